using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace CloudStorage {
	/// <summary>The server side of the handshake: the methods that start its message senders (ServerHandshake.cs).</summary>
	internal sealed partial class ServerHandshake {
		internal override bool IsServer() { return true; }

		/// <summary>
		/// AsyncTaskMethodBuilder is a struct, so it is taken by ref. The Task returned then comes
		/// from the builder the machine itself completes, not from a copy.
		/// </summary>
		private static Task Start<T>(T machine, ref AsyncTaskMethodBuilder builder) where T : IAsyncStateMachine {
			builder.Start(ref machine);
			return builder.Task;
		}

		internal Task SendServerHelloDoneAsync() {
			// State -1 means not started, so the first MoveNext takes the start branch.
			ServerHelloDoneSender m = new ServerHelloDoneSender { Owner = this, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			return Start(m, ref m.Builder);
		}

		/// <summary>CertificateRequest: TLS 1.0-1.2 with certificate types and CA names, or with tls13 the extension-based one.</summary>
		internal Task SendCertificateRequestAsync(bool tls13) {
			if (tls13) {
				CertificateRequestExtensionsSender e = new CertificateRequestExtensionsSender { Owner = this, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
				return Start(e, ref e.Builder);
			}
			CertificateRequestSender m = new CertificateRequestSender { Owner = this, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			return Start(m, ref m.Builder);
		}

		/// <summary>Certificate: the TLS 1.0-1.2 list, or with tls13 the message with request context and entry extensions.</summary>
		internal Task SendCertificateAsync(bool tls13) {
			if (tls13) {
				CertificateMessageSender e = new CertificateMessageSender { Owner = this, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
				return Start(e, ref e.Builder);
			}
			CertificateChainSender m = new CertificateChainSender { Owner = this, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			return Start(m, ref m.Builder);
		}

		internal Task SendChangeCipherSpecAsync() {
			ChangeCipherSpecSender m = new ChangeCipherSpecSender { Owner = this, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			return Start(m, ref m.Builder);
		}

		internal Task SendFinishedAsync(CryptoUtils keyMaterial) {
			FinishedSender m = new FinishedSender { Owner = this, KeyMaterial = keyMaterial, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			return Start(m, ref m.Builder);
		}

		internal Task SendAlertAsync(int level, int description) {
			AlertSender m = new AlertSender { Owner = this, Level = level, Description = description, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			return Start(m, ref m.Builder);
		}

		/// <summary>ServerKeyExchange, as the suite's key exchange needs it (none for plain RSA).</summary>
		internal Task SendServerKeyExchangeAsync() {
			HandshakeStepRunner m = new HandshakeStepRunner { Owner = this, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			return Start(m, ref m.Builder);
		}

		internal Task SendEphemeralRsaKeyExchangeAsync() {
			RsaKeyExchangeSender m = new RsaKeyExchangeSender { Owner = this, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			return Start(m, ref m.Builder);
		}

		internal Task SendDhKeyExchangeAsync() {
			DhKeyExchangeSender m = new DhKeyExchangeSender { Owner = this, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			return Start(m, ref m.Builder);
		}

		internal Task SendEcdhKeyExchangeAsync() {
			// ECDHE's ServerKeyExchange is built and sent by PendingFlightSender.
			PendingFlightSender m = new PendingFlightSender { Owner = this, State = -1, Builder = AsyncTaskMethodBuilder.Create() };
			return Start(m, ref m.Builder);
		}

		/// <summary>A machine with no state: nothing to run.</summary>
		private sealed partial class EmptyStateMachine {
			void IAsyncStateMachine.MoveNext() {
			}
		}

		/// <summary>ServerKeyExchange for ECDHE (RFC 8422 5.4): curve type 3 (named_curve), curve, point, and unless anonymous the signature.</summary>
		private sealed partial class PendingFlightSender {
			void IAsyncStateMachine.MoveNext() {
				int state = State;
				try {
					TaskAwaiter awaiter;
					// State 0 means MoveNext is resuming after the send it awaited.
					if (state != 0) {
						curveId = Owner.pendingContext.NamedCurve;
						keyExchangeParams = new KeyExchangeParams(curveId);
						publicKey = keyExchangeParams.GetPublicKey();
						keyLength = publicKey.Length;
						// 1 byte curve type, 2 bytes curve, 1 byte point length.
						paramsStream = new FrameStream(keyLength + 4);
						paramsStream.WriteByte(3);
						paramsStream.WriteUInt16(curveId);
						// The point length is a single byte, so the point must be at most 255
						// bytes. A 65-byte point gives a 69-byte buffer.
						paramsStream.WriteByte(keyLength);
						paramsStream.Write(publicKey);
						serverParams = paramsStream.y();
						// Handshake type 12 is ServerKeyExchange; the params go first and the
						// signature follows.
						message = Owner.CreateHandshakeMessage(12);
						message.Write(serverParams);
						if (!Owner.pendingContext.Suite.KeyExchange.IsAnonymous()) {
							bool rsaSigned = Owner.pendingContext.Suite.KeyExchange.IsRsa();
							// Before TLS 1.2, an RSA signature covers MD5 and SHA-1 together and
							// an ECDSA one covers SHA-1 alone.
							hashAlgorithm = rsaSigned ? "MD5SHA1" : "SHA1";
							if (Owner.pendingContext.IsTls12()) {
								string signatureName = "sha1";
								// HashPreference 1 picks SHA-256 and 2 picks SHA-384; any other
								// value stays with SHA-1.
								if (Owner.pendingContext.HashPreference == 1) {
									signatureName = "sha256";
									hashAlgorithm = "SHA256";
								}
								if (Owner.pendingContext.HashPreference == 2) {
									signatureName = "sha384";
									hashAlgorithm = "SHA384";
								}
								// Only TLS 1.2 puts the signature and hash algorithm pair ahead of
								// the signature.
								message.Write(EncodeSignatureAlgorithms(signatureName + (rsaSigned ? "-rsa" : "-ecdsa")));
							}
							signature = Owner.SignParameters(serverParams, hashAlgorithm);
							// The signature length is written as 2 bytes.
							message.WriteUInt16(signature.Length);
							message.Write(signature);
							// The signing info records the same hash that signed the params.
							Owner.localSigningInfo = Owner.CreateSigningInfo(Owner.pendingContext.ServerKey, hashAlgorithm, false);
						}
						// Kept for the shared secret with the client's point.
						Owner.pendingContext.EcdhParameters = keyExchangeParams;
						awaiter = Owner.SendHandshakeMessageAsync(message).GetAwaiter();
						if (!awaiter.IsCompleted) {
							// State 0 and the saved awaiter make the resumed MoveNext take the
							// else branch.
							State = 0;
							pendingAwaiter = awaiter;
							PendingFlightSender machine = this;
							Builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
							return;
						}
					} else {
						awaiter = pendingAwaiter;
						pendingAwaiter = default(TaskAwaiter);
						State = -1;
					}
					awaiter.GetResult();
					Owner.Log("ServerKeyExchange message with ECDH keys sent");
				} catch (Exception ex) {
					// State -2 marks the machine as finished. Fields are cleared so the machine
					// keeps no key material or message buffers.
					State = -2;
					ClearFields();
					Builder.SetException(ex);
					return;
				}
				State = -2;
				ClearFields();
				Builder.SetResult();
			}

			private void ClearFields() {
				keyExchangeParams = null;
				publicKey = null;
				paramsStream = null;
				serverParams = null;
				message = null;
				hashAlgorithm = null;
				signature = null;
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
			}
		}
	}
}
