/*
 * Builds and sends the server's outgoing TLS handshake messages, the ChangeCipherSpec record and
 * alerts, each as a hand-written IAsyncStateMachine class driven by an AsyncTaskMethodBuilder.
 * Each class keeps the Owner handshake in a field and reads or updates its shared state:
 * pendingContext (suite, version, request context, key material), activeContext, localCertificate
 * and localSigningInfo. A first MoveNext builds the message and starts the send. If the send has
 * not finished, the awaiter is parked and MoveNext is scheduled again to finish the step.
 * HandshakeStepRunner picks one of the ServerKeyExchange senders from the suite's key-exchange
 * algorithm, and those senders store their ephemeral RSA key or DH parameters on pendingContext.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace CloudStorage {
 	internal sealed partial class ServerHandshake : TlsHandshakeBase {
		private sealed partial class EmptyStateMachine : System.Runtime.CompilerServices.IAsyncStateMachine {
        /// <summary>
        /// Intentionally empty: these machines are reference types, so the builder never needs a
        /// boxed copy handed back to it.
        /// </summary>
        void System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine stateMachine) {}
    }

		/// <summary>
		/// Sends ServerHelloDone, the bodiless handshake message that ends the server's flight.
		/// </summary>
		private sealed class ServerHelloDoneSender : IAsyncStateMachine {
			/// <summary>
			/// Must not be 0 on the first MoveNext, because 0 means "resume from pendingAwaiter".
			/// It becomes -1 while running and -2 once finished.
			/// </summary>
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ServerHandshake Owner;
			private FrameStream message;
			private TaskAwaiter pendingAwaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					TaskAwaiter awaiter;
					if (state != 0) {
						// Handshake type 14 with no body bytes written after the header.
						message = Owner.CreateHandshakeMessage(14);
						awaiter = Owner.SendHandshakeMessageAsync(message).GetAwaiter();
						// A send that has already completed falls straight through to GetResult in
						// this same call, with no rescheduling.
						if (!awaiter.IsCompleted) {
							State = 0;
							pendingAwaiter = awaiter;
							ServerHelloDoneSender machine = this;
							// Registers this machine so that MoveNext runs again when the send
							// completes, entering the else branch below with State 0.
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
							return;
						}
					} else {
						awaiter = pendingAwaiter;
						pendingAwaiter = default(TaskAwaiter);
						State = -1;
					}
					// Rethrows any failure from the send, which the catch routes to
					// Builder.SetException so the caller's Task faults.
					awaiter.GetResult();
					Owner.Log("ServerHelloDone message sent");
				} catch (Exception ex) {
					State = -2;
					// Dropping the message on both exit paths stops a finished machine from
					// keeping the buffer alive.
					message = null;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				message = null;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Builds the CertificateRequest in the list-of-authorities layout. On success it marks the
		/// owner as having requested client authentication.
		/// </summary>
		private sealed class CertificateRequestSender : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ServerHandshake Owner;
			private FrameStream message;
			private List<CertificateHandle> authorities;
			private int lengthPosition;
			private int authoritiesLength;
			private byte[] signatureAlgorithms;
			private int index;
			private byte[] encodedName;
			private TaskAwaiter pendingAwaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					TaskAwaiter awaiter;
					if (state != 0) {
						message = Owner.CreateHandshakeMessage(13);
						// These three bytes form the certificate-types field: the first byte is
						// the count and two one-byte entries follow.
						message.WriteByte(2);
						message.WriteByte(1);
						message.WriteByte(2);
						// Only TLS 1.2 carries the supported signature algorithms, written with a
						// 2-byte length prefix ahead of the encoded list.
						if (Owner.pendingContext.IsTls12()) {
							signatureAlgorithms = EncodeSignatureAlgorithms("sha256-rsa,sha1-dsa");
							message.WriteUInt16(signatureAlgorithms.Length);
							message.Write(signatureAlgorithms);
							signatureAlgorithms = null;
						}
						// The argument is a semicolon-separated list of CA bundle file paths, and
						// the trusted certificates loaded from it supply the authority names.
						authorities = TrustStore.LoadTrustedCertificates("/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem", true);
						// The two-byte zero written next is a placeholder, which WriteUInt16At
						// overwrites with authoritiesLength once the loop has ended.
						lengthPosition = message.c();
						message.WriteUInt16(0);
						authoritiesLength = 0;
						for (index = 0; index < authorities.Count; index++) {
							encodedName = NameEncoder.Encode(authorities[index].GetSubjectName());
							// Stops before an entry that would take the value from c() past 16384.
							// For example, at 16000 with a 400-byte name, 16000+400+2 is over the
							// limit, so the loop breaks and only the names already written are
							// counted.
							if (message.c() + encodedName.Length + 2 > 16384) {
								Owner.Log("CA certificates list exceeds 16K. The list will be truncated.");
								break;
							}
							message.WriteUInt16(encodedName.Length);
							message.Write(encodedName);
							// Each entry counts its name bytes plus the 2-byte prefix, so names of
							// 50 and 70 bytes give 124.
							authoritiesLength += encodedName.Length + 2;
							encodedName = null;
						}
						message.WriteUInt16At(lengthPosition, authoritiesLength);
						awaiter = Owner.SendHandshakeMessageAsync(message).GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = 0;
							pendingAwaiter = awaiter;
							CertificateRequestSender machine = this;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
							return;
						}
					} else {
						awaiter = pendingAwaiter;
						pendingAwaiter = default(TaskAwaiter);
						State = -1;
					}
					awaiter.GetResult();
					// Set only after the send succeeds, so a failed send leaves clientAuthState
					// unchanged.
					Owner.clientAuthState = 3;
					Owner.Log("CertificateRequest message sent");
				} catch (Exception ex) {
					State = -2;
					message = null;
					authorities = null;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				message = null;
				authorities = null;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Builds the CertificateRequest in the context-plus-extensions layout used by TLS 1.3. The
		/// same handshake type 13 is used, but the body comes entirely from
		/// RequestExtensions.Serialize.
		/// </summary>
		private sealed class CertificateRequestExtensionsSender : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ServerHandshake Owner;
			private FrameStream message;
			private RequestExtensions request;
			private ExtensionEntry signatureExtension;
			private TaskAwaiter pendingAwaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					TaskAwaiter awaiter;
					if (state != 0) {
						message = Owner.CreateHandshakeMessage(13);
						request = new RequestExtensions();
						// A null request context is sent as an empty byte array, so the serialized
						// field is always present.
						request.Context = Owner.pendingContext.CertificateRequestContext != null ? Owner.pendingContext.CertificateRequestContext : ComponentCore.EmptyBytes;
						signatureExtension = new ExtensionEntry();
						// The single extension carries Owner.signatureAlgorithms, and no other
						// extensions are added.
						signatureExtension.SetSignatureAlgorithms(Owner.signatureAlgorithms);
						request.Extensions.Add(signatureExtension);
						message.Write(request.Serialize());
						awaiter = Owner.SendHandshakeMessageAsync(message).GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = 0;
							pendingAwaiter = awaiter;
							CertificateRequestExtensionsSender machine = this;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
							return;
						}
					} else {
						awaiter = pendingAwaiter;
						pendingAwaiter = default(TaskAwaiter);
						State = -1;
					}
					awaiter.GetResult();
					Owner.Log("CertificateRequest message sent");
				} catch (Exception ex) {
					State = -2;
					message = null;
					request = null;
					signatureExtension = null;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				message = null;
				request = null;
				signatureExtension = null;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Sends the ChangeCipherSpec record and then moves the write side onto the pending cipher
		/// and MAC.
		/// </summary>
		private sealed class ChangeCipherSpecSender : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ServerHandshake Owner;
			private FrameStream payload;
			private TaskAwaiter pendingAwaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					TaskAwaiter awaiter;
					if (state != 0) {
						// The one-byte payload 1 goes out as record type 20 through
						// SendRecordAsync rather than as a handshake message, using the pending
						// version.
						payload = new FrameStream();
						payload.WriteByte(1);
						awaiter = Owner.SendRecordAsync(20, Owner.pendingContext.Version, payload).GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = 0;
							pendingAwaiter = awaiter;
							ChangeCipherSpecSender machine = this;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
							return;
						}
					} else {
						awaiter = pendingAwaiter;
						pendingAwaiter = default(TaskAwaiter);
						State = -1;
					}
					awaiter.GetResult();
					// The switch runs only after the record has been sent, so the ChangeCipherSpec
					// itself leaves under the previous write state. When deferWriteSwitch is set,
					// the new layer is attached to recordStream and parked in pendingRecordLayer
					// instead of being installed.
					if (Owner.deferWriteSwitch) {
						Owner.pendingRecordLayer = new RecordLayer(Owner.pendingContext.WriteCipher, Owner.pendingContext.WriteMac);
						Owner.pendingRecordLayer.Attach(Owner.recordStream);
					} else {
						Owner.SetWriteRecordLayer(new RecordLayer(Owner.pendingContext.WriteCipher, Owner.pendingContext.WriteMac));
					}
					// activeContext becomes the pending context unless the switch is deferred and
					// a context is already active. In that case the old context stays but takes
					// over the pending write sequence below.
					if (!Owner.deferWriteSwitch || Owner.activeContext == null) {
						Owner.activeContext = Owner.pendingContext;
					}
					Owner.activeContext.WriteSequence = Owner.pendingContext.WriteSequence;
					// Resetting the sequence starts record numbering from scratch for the new
					// write keys.
					Owner.activeContext.WriteSequence.Reset();
					Owner.Log("ChangeCipherSpec message sent. Switching write context");
				} catch (Exception ex) {
					State = -2;
					payload = null;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				payload = null;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Sends Finished, whose body is verify data computed from the handshake hash. KeyMaterial
		/// must be set before the first MoveNext.
		/// </summary>
		private sealed class FinishedSender : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public CryptoUtils KeyMaterial;
			public ServerHandshake Owner;
			private byte[] handshakeHash;
			private FrameStream message;
			private TaskAwaiter pendingAwaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					TaskAwaiter awaiter;
					if (state != 0) {
						// The handshake hash is taken before this message is built, so the verify
						// data covers only the messages exchanged up to this point.
						handshakeHash = KeyMaterial.GetHandshakeHash(true);
						message = Owner.CreateHandshakeMessage(20);
						// The result is stored on the owner's field for its role, so it stays
						// available after this machine clears its own fields.
						if (Owner.IsServer()) {
							Owner.serverVerifyData = Owner.ComputeVerifyData(KeyMaterial, handshakeHash, true);
							message.Write(Owner.serverVerifyData);
						} else {
							Owner.clientVerifyData = Owner.ComputeVerifyData(KeyMaterial, handshakeHash, true);
							message.Write(Owner.clientVerifyData);
						}
						awaiter = Owner.SendHandshakeMessageAsync(message).GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = 0;
							pendingAwaiter = awaiter;
							FinishedSender machine = this;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
							return;
						}
					} else {
						awaiter = pendingAwaiter;
						pendingAwaiter = default(TaskAwaiter);
						State = -1;
					}
					awaiter.GetResult();
					Owner.Log("Finished message sent");
				} catch (Exception ex) {
					State = -2;
					handshakeHash = null;
					message = null;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				handshakeHash = null;
				message = null;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Sends a two-byte alert record of type 21. Level and Description must be set by the
		/// caller before the machine starts.
		/// </summary>
		private sealed class AlertSender : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public int Level;
			public int Description;
			public ServerHandshake Owner;
			private FrameStream payload;
			private short version;
			private TaskAwaiter pendingAwaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					TaskAwaiter awaiter;
					if (state != 0) {
						// The payload holds Level then Description, each written as a single byte.
						payload = new FrameStream(2);
						payload.WriteByte(Level);
						payload.WriteByte(Description);
						// Falls back to the active context's version when no context is pending,
						// so at least one of the two contexts must be non-null.
						version = Owner.pendingContext != null ? Owner.pendingContext.Version : Owner.activeContext.Version;
						awaiter = Owner.SendRecordAsync(21, version, payload).GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = 0;
							pendingAwaiter = awaiter;
							AlertSender machine = this;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
							return;
						}
					} else {
						awaiter = pendingAwaiter;
						pendingAwaiter = default(TaskAwaiter);
						State = -1;
					}
					awaiter.GetResult();
				} catch (Exception ex) {
					State = -2;
					payload = null;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				payload = null;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Sends the Certificate message as a 3-byte-prefixed list of 3-byte-prefixed DER entries,
		/// built from localCertificate and completed from CA bundles when needed.
		/// </summary>
		private sealed class CertificateChainSender : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ServerHandshake Owner;
			private FrameStream message;
			private FrameStream chainData;
			private CertificateHandle[] chain;
			private NameValueList extraCertificates;
			private CertificateLoader loader;
			private NameValueList loadedCertificates;
			private int loadIndex;
			private List<CertificateHandle> candidates;
			private List<CertificateHandle> trusted;
			private List<CertificateHandle> chainList;
			private int trustedIndex;
			private int extraIndex;
			private int chainIndex;
			private int sendIndex;
			private byte[] encoded;
			private TaskAwaiter pendingAwaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					TaskAwaiter awaiter;
					if (state != 0) {
						message = Owner.CreateHandshakeMessage(11);
						// With no local certificate the list is empty: a 3-byte zero length is
						// written, and the omission is only logged when a client was asked for a
						// certificate.
						if (Owner.localCertificate == null) {
							message.WriteUInt24(0);
							if (Owner.pendingContext.CertificateRequested && Owner.pendingContext.IsClient) Owner.Log("Client certificate is not specified.");
						} else {
							chainData = new FrameStream();
							chain = null;
							try {
								extraCertificates = new NameValueList();
								// Certificates from extraCertificatesPath are re-wrapped from
								// their encoded bytes and are offered both to BuildChain and as
								// completion candidates.
								if (!ByteSegmentFactory.IsNullOrEmpty(Owner.extraCertificatesPath)) {
									loader = new CertificateLoader();
									loader.Load(Owner.extraCertificatesPath);
									loadedCertificates = loader.GetCertificates();
									for (loadIndex = 0; loadIndex < loadedCertificates.Count; loadIndex++) {
										extraCertificates.Add(new CertificateHandle(((CertificateHolder)loadedCertificates[loadIndex]).GetEncoded()));
									}
									loader = null;
									loadedCertificates = null;
								}
								chain = Owner.localCertificate.BuildChain(extraCertificates);
								// Completion is attempted when the built chain is empty or its
								// last element is not self-signed. Trusted bundle certificates
								// come first in the candidate list, followed by the extra
								// certificates.
								if (chain.Length == 0 || !chain[chain.Length - 1].IsSelfSigned()) {
									candidates = new List<CertificateHandle>();
									trusted = TrustStore.LoadTrustedCertificates("/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem", true);
									for (trustedIndex = 0; trustedIndex < trusted.Count; trustedIndex++) candidates.Add(trusted[trustedIndex]);
									for (extraIndex = 0; extraIndex < extraCertificates.Count; extraIndex++) candidates.Add((CertificateHandle)extraCertificates[extraIndex]);
									chainList = new List<CertificateHandle>();
									for (chainIndex = 0; chainIndex < chain.Length; chainIndex++) {
										chainList.Add(chain[chainIndex]);
									}
									// On failure the error is reported and chain keeps what
									// BuildChain returned. On success it is replaced by the
									// completed list.
									if (!TrustStore.CompleteChain(chainList, candidates)) {
										Owner.ReportError(279, "Could not get certificate chain for our certificate");
									} else {
										chain = chainList.ToArray();
									}
									candidates = null;
									trusted = null;
									chainList = null;
								}
								extraCertificates = null;
							} catch (ApiException) {
								Owner.ReportError(279, "Could not get certificate chain for our certificate");
								chain = new CertificateHandle[] { Owner.localCertificate };
							}
							for (sendIndex = 0; chain != null && sendIndex < chain.Length; sendIndex++) {
								// The last element is left out unless it is the only one. For
								// example, [leaf, intermediate, root] sends leaf and intermediate,
								// while [leaf] sends leaf.
								if (sendIndex == chain.Length - 1 && sendIndex > 0) {
									break;
								}
								encoded = chain[sendIndex].GetEncoded();
								// Entries whose encoding is null or empty are skipped and take no
								// length prefix.
								if (encoded != null && encoded.Length != 0) {
									chainData.WriteUInt24(encoded.Length);
									chainData.Write(encoded);
								}
								encoded = null;
							}
							// The outer 3-byte prefix is taken from chainData.c(), and chainData's
							// bytes are then copied in after it.
							message.WriteUInt24(chainData.c());
							message.E(chainData.y(), 0, chainData.c());
							// The signing info is captured here so that a later key-exchange
							// signature matches the certificate just sent.
							Owner.localSigningInfo = Owner.localCertificate.GetSigningInfo();
							chainData = null;
							chain = null;
						}
						awaiter = Owner.SendHandshakeMessageAsync(message).GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = 0;
							pendingAwaiter = awaiter;
							CertificateChainSender machine = this;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
							return;
						}
					} else {
						awaiter = pendingAwaiter;
						pendingAwaiter = default(TaskAwaiter);
						State = -1;
					}
					awaiter.GetResult();
					if (Owner.localCertificate != null) Owner.Log("Certificate sent to peer");
				} catch (Exception ex) {
					State = -2;
					message = null;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				message = null;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Same chain selection and trimming as CertificateChainSender, but the entries go into a
		/// CertificateMessageBuilder that also carries the request context.
		/// </summary>
		private sealed class CertificateMessageSender : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ServerHandshake Owner;
			private FrameStream message;
			private CertificateMessageBuilder certificateMessage;
			private CertificateHandle[] chain;
			private NameValueList extraCertificates;
			private CertificateLoader loader;
			private NameValueList loadedCertificates;
			private int loadIndex;
			private List<CertificateHandle> candidates;
			private List<CertificateHandle> trusted;
			private List<CertificateHandle> chainList;
			private int trustedIndex;
			private int extraIndex;
			private int chainIndex;
			private int sendIndex;
			private TaskAwaiter pendingAwaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					TaskAwaiter awaiter;
					if (state != 0) {
						message = Owner.CreateHandshakeMessage(11);
						certificateMessage = new CertificateMessageBuilder(true);
						// A null request context becomes an empty array, the same rule the
						// CertificateRequest sender applies.
						certificateMessage.RequestContext = Owner.pendingContext.CertificateRequestContext == null ? ComponentCore.EmptyBytes : Owner.pendingContext.CertificateRequestContext;
						// With no local certificate the builder is serialized with an empty
						// certificate list.
						if (Owner.localCertificate == null) {
							if (Owner.pendingContext.CertificateRequested && Owner.pendingContext.IsClient) Owner.Log("Client certificate is not specified.");
						} else {
							chain = null;
							try {
								extraCertificates = new NameValueList();
								if (!ByteSegmentFactory.IsNullOrEmpty(Owner.extraCertificatesPath)) {
									loader = new CertificateLoader();
									loader.Load(Owner.extraCertificatesPath);
									loadedCertificates = loader.GetCertificates();
									for (loadIndex = 0; loadIndex < loadedCertificates.Count; loadIndex++) {
										extraCertificates.Add(new CertificateHandle(((CertificateHolder)loadedCertificates[loadIndex]).GetEncoded()));
									}
									loader = null;
									loadedCertificates = null;
								}
								chain = Owner.localCertificate.BuildChain(extraCertificates);
								if (chain.Length == 0 || !chain[chain.Length - 1].IsSelfSigned()) {
									candidates = new List<CertificateHandle>();
									trusted = TrustStore.LoadTrustedCertificates("/etc/ssl/ca-bundle.pem;/etc/pki/tls/certs/ca-bundle.crt;/etc/ssl/certs/ca-certificates.crt;/etc/pki/tls/cacert.pem", true);
									for (trustedIndex = 0; trustedIndex < trusted.Count; trustedIndex++) candidates.Add(trusted[trustedIndex]);
									for (extraIndex = 0; extraIndex < extraCertificates.Count; extraIndex++) candidates.Add((CertificateHandle)extraCertificates[extraIndex]);
									chainList = new List<CertificateHandle>();
									for (chainIndex = 0; chainIndex < chain.Length; chainIndex++) {
										chainList.Add(chain[chainIndex]);
									}
									if (!TrustStore.CompleteChain(chainList, candidates)) {
										Owner.ReportError(279, "Could not get certificate chain for our certificate");
									} else {
										chain = chainList.ToArray();
									}
									candidates = null;
									trusted = null;
									chainList = null;
								}
								extraCertificates = null;
							} catch (ApiException) {
								Owner.ReportError(279, "Could not get certificate chain for our certificate");
								chain = new CertificateHandle[] { Owner.localCertificate };
							}
							// Drops the final chain element when there is more than one, exactly
							// as in the 3-byte-prefixed sender.
							for (sendIndex = 0; chain != null && sendIndex < chain.Length; sendIndex++) {
								if (sendIndex == chain.Length - 1 && sendIndex > 0) {
									break;
								}
								certificateMessage.Certificates.Add(chain[sendIndex].GetEncoded());
							}
							Owner.localSigningInfo = Owner.localCertificate.GetSigningInfo();
							chain = null;
						}
						message.Write(certificateMessage.ToArray());
						awaiter = Owner.SendHandshakeMessageAsync(message).GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = 0;
							pendingAwaiter = awaiter;
							CertificateMessageSender machine = this;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
							return;
						}
					} else {
						awaiter = pendingAwaiter;
						pendingAwaiter = default(TaskAwaiter);
						State = -1;
					}
					awaiter.GetResult();
					if (Owner.localCertificate != null) Owner.Log("Certificate sent to peer");
				} catch (Exception ex) {
					State = -2;
					message = null;
					certificateMessage = null;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				message = null;
				certificateMessage = null;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Chooses which ServerKeyExchange to send from the suite's key-exchange algorithm and
		/// awaits it. States 0 to 2 record which sender was pending.
		/// </summary>
		private sealed class HandshakeStepRunner : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ServerHandshake Owner;
			private int keyExchange;
			private TaskAwaiter pendingAwaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					TaskAwaiter awaiter = default(TaskAwaiter);
					bool hasAwaiter = false;
					// All three pending states resume the same way, because only the parked
					// awaiter is needed; any other State value starts a fresh run.
					if (state >= 0 && state <= 2) {
						awaiter = pendingAwaiter;
						pendingAwaiter = default(TaskAwaiter);
						State = -1;
						hasAwaiter = true;
					} else {
						keyExchange = Owner.pendingContext.Suite.KeyExchange.GetAlgorithm();
						Task step = null;
						int nextState = -1;
						switch (keyExchange) {
						// Algorithm 2 sends a message only when the context asks for an ephemeral
						// RSA key. Otherwise step stays null and nothing is sent.
						case 2:
							if (Owner.pendingContext.RequiresEphemeralRsa()) {
								step = Owner.SendEphemeralRsaKeyExchangeAsync();
								nextState = 0;
							}
							break;
						case 5:
						case 6:
						case 7:
						case 8:
						case 9:
						case 10:
							step = Owner.SendDhKeyExchangeAsync();
							nextState = 1;
							break;
						case 11:
						case 12:
						case 15:
							step = Owner.SendEcdhKeyExchangeAsync();
							nextState = 2;
							break;
						}
						// Algorithms not listed, or case 2 without ephemeral RSA, leave step null,
						// and the machine completes successfully without sending anything.
						if (step != null) {
							awaiter = step.GetAwaiter();
							if (!awaiter.IsCompleted) {
								State = nextState;
								pendingAwaiter = awaiter;
								HandshakeStepRunner machine = this;
								Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
								return;
							}
							// A step that has already completed is still passed through GetResult,
							// so that its exception surfaces here.
							hasAwaiter = true;
						}
					}
					if (hasAwaiter) {
						awaiter.GetResult();
					}
				} catch (Exception ex) {
					State = -2;
					Builder.SetException(ex);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Generates an ephemeral RSA key, sends its modulus and exponent in a signed
		/// ServerKeyExchange, and keeps the key on pendingContext for the later key exchange.
		/// </summary>
		private sealed class RsaKeyExchangeSender : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ServerHandshake Owner;
			private RSAParameters rsaKey;
			private byte[] modulus;
			private byte[] exponent;
			private FrameStream paramsStream;
			private byte[] serverParams;
			private FrameStream message;
			private byte[] signature;
			private TaskAwaiter pendingAwaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					TaskAwaiter awaiter;
					if (state != 0) {
						rsaKey = CryptoUtils.GenerateRsaKey();
						modulus = CryptoUtils.ToUnsigned(rsaKey.Modulus);
						exponent = CryptoUtils.ToUnsigned(rsaKey.Exponent);
						// The key is stored before the message is sent, so it is already on the
						// context when the send completes.
						Owner.pendingContext.SetEphemeralRsaKey(rsaKey);
						// The capacity covers both values plus two 2-byte length prefixes. For
						// example, a 128-byte modulus and a 3-byte exponent give 135 bytes.
						paramsStream = new FrameStream(modulus.Length + exponent.Length + 4);
						paramsStream.WriteUInt16(modulus.Length);
						paramsStream.Write(modulus);
						paramsStream.WriteUInt16(exponent.Length);
						paramsStream.Write(exponent);
						serverParams = paramsStream.y();
						message = Owner.CreateHandshakeMessage(12);
						message.Write(serverParams);
						// The signature covers exactly the serialized parameters, using the
						// MD5SHA1 hash, and is written with a 2-byte length prefix.
						signature = Owner.SignParameters(serverParams, "MD5SHA1");
						message.WriteUInt16(signature.Length);
						message.Write(signature);
						awaiter = Owner.SendHandshakeMessageAsync(message).GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = 0;
							pendingAwaiter = awaiter;
							RsaKeyExchangeSender machine = this;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
							return;
						}
					} else {
						awaiter = pendingAwaiter;
						pendingAwaiter = default(TaskAwaiter);
						State = -1;
					}
					awaiter.GetResult();
					Owner.Log("ServerKeyExchange message with ephemeral RSA keys sent");
					// The signing info for the server key is recorded only after a successful
					// send.
					Owner.localSigningInfo = Owner.CreateSigningInfo(Owner.pendingContext.ServerKey, "MD5SHA1", false);
				} catch (Exception ex) {
					State = -2;
					ClearFields();
					Builder.SetException(ex);
					return;
				}
				State = -2;
				ClearFields();
				Builder.SetResult();
			}

			/// <summary>
			/// Called on both the success and failure paths, so key material and buffers are not
			/// kept by a finished machine.
			/// </summary>
			private void ClearFields() {
				rsaKey = default(RSAParameters);
				modulus = null;
				exponent = null;
				paramsStream = null;
				serverParams = null;
				message = null;
				signature = null;
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		/// <summary>
		/// Creates DH parameters, sends the prime, generator and public value, signs them unless
		/// the suite is anonymous, and stores the parameters on pendingContext.
		/// </summary>
		private sealed class DhKeyExchangeSender : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ServerHandshake Owner;
			private DiffieHellmanParams dhParams;
			private byte[] prime;
			private byte[] generator;
			private byte[] publicValue;
			private FrameStream paramsStream;
			private byte[] serverParams;
			private FrameStream message;
			private bool rsaSigned;
			private string hashAlgorithm;
			private byte[] signature;
			private string signatureName;
			private TaskAwaiter pendingAwaiter;

			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					TaskAwaiter awaiter;
					if (state != 0) {
						dhParams = DiffieHellmanParams.Create();
						// The key size comes from the suite's key exchange and the group from
						// Owner.dhGroup.
						dhParams.Initialize(Owner.pendingContext.Suite.KeyExchange.GetKeySize(), Owner.dhGroup, false);
						prime = CryptoUtils.ToUnsigned(dhParams.GetPrime());
						generator = dhParams.GetGenerator();
						publicValue = CryptoUtils.ToUnsigned(dhParams.GetPublicValue());
						// Three 2-byte prefixes give the extra 6 bytes. For example, a 256-byte
						// prime, a 1-byte generator and a 256-byte public value give 519.
						paramsStream = new FrameStream(prime.Length + generator.Length + publicValue.Length + 6);
						paramsStream.WriteUInt16(prime.Length);
						paramsStream.Write(prime);
						paramsStream.WriteUInt16(generator.Length);
						paramsStream.Write(generator);
						paramsStream.WriteUInt16(publicValue.Length);
						paramsStream.Write(publicValue);
						serverParams = paramsStream.y();
						message = Owner.CreateHandshakeMessage(12);
						message.Write(serverParams);
						// Anonymous suites send the parameters unsigned and leave localSigningInfo
						// untouched.
						if (!Owner.pendingContext.Suite.KeyExchange.IsAnonymous()) {
							rsaSigned = Owner.pendingContext.Suite.KeyExchange.IsRsa();
							hashAlgorithm = rsaSigned ? "MD5SHA1" : "SHA1";
							// In TLS 1.2 the algorithm pair is written before the signature. For
							// example, RSA with HashPreference 2 gives "sha384-rsa" and SHA384,
							// while DSA always gives "sha1-dsa" and SHA1. Earlier versions write
							// no pair and hash with MD5SHA1 for RSA or SHA1 otherwise.
							if (Owner.pendingContext.IsTls12()) {
								signatureName = "sha1";
								if (rsaSigned && Owner.pendingContext.HashPreference == 1) {
									signatureName = "sha256";
									hashAlgorithm = "SHA256";
								}
								if (rsaSigned && Owner.pendingContext.HashPreference == 2) {
									signatureName = "sha384";
									hashAlgorithm = "SHA384";
								}
								message.Write(EncodeSignatureAlgorithms(signatureName + (rsaSigned ? "-rsa" : "-dsa")));
								signatureName = null;
							}
							signature = Owner.SignParameters(serverParams, hashAlgorithm);
							message.WriteUInt16(signature.Length);
							message.Write(signature);
							Owner.localSigningInfo = Owner.CreateSigningInfo(Owner.pendingContext.ServerKey, hashAlgorithm, false);
							hashAlgorithm = null;
							signature = null;
						}
						// Stored before the send so the parameters are on the context when the
						// peer's key exchange arrives.
						Owner.pendingContext.DhParameters = dhParams;
						awaiter = Owner.SendHandshakeMessageAsync(message).GetAwaiter();
						if (!awaiter.IsCompleted) {
							State = 0;
							pendingAwaiter = awaiter;
							DhKeyExchangeSender machine = this;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
							return;
						}
					} else {
						awaiter = pendingAwaiter;
						pendingAwaiter = default(TaskAwaiter);
						State = -1;
					}
					awaiter.GetResult();
					Owner.Log("ServerKeyExchange message with Diffie-Hellman keys sent");
				} catch (Exception ex) {
					State = -2;
					ClearFields();
					Builder.SetException(ex);
					return;
				}
				State = -2;
				ClearFields();
				Builder.SetResult();
			}

			/// <summary>
			/// Shared by both exit paths to release the parameter buffers and the message once the
			/// machine has finished.
			/// </summary>
			private void ClearFields() {
				dhParams = null;
				prime = null;
				generator = null;
				publicValue = null;
				paramsStream = null;
				serverParams = null;
				message = null;
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}

		private sealed partial class PendingFlightSender : IAsyncStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			public ServerHandshake Owner;
			private KeyExchangeParams keyExchangeParams;
			private byte[] publicKey;
			private FrameStream paramsStream;
			private byte[] serverParams;
			private FrameStream message;
			private string hashAlgorithm;
			private byte[] signature;
			private int curveId;
			private int keyLength;
			private TaskAwaiter pendingAwaiter;
		}
}
}
