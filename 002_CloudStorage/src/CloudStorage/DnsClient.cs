/*
 * Implements a DNS resolver client that encodes queries in the standard DNS wire format and sends
 * them over the base class's socket, a TCP helper or a separate transport object. Replies are
 * parsed back into three record lists (answer, authority, additional). ResolveAsync picks UDP or
 * TCP from connectionMode and calls QueryAsync. QueryAsync either hands the name to NativeDnsApi
 * or sends a packet and waits for ParseResponseAsync, which fills the lists, statusCode and
 * statusText and raises OnResponse. Binary replies are decoded with support for compression
 * pointers, and replies are read as JSON when transportKind is 3 and dohMethod is 2. The
 * inResponseEvent flag keeps a new query from starting while a reply is still being delivered, and
 * ProcessRequestAsync reads and writes settings such as ConnectionMode, DoHMethod and UseIDNs.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using nsoftware.Sys.Internal.Public;

namespace CloudStorage
{
	/// <summary>
	/// DNS client built on DnsClient2; all per-query state lives in the fields below, and Reset
	/// restores them.
	/// </summary>
	internal sealed class DnsClient : DnsClient2
	{
		/// <summary>
		/// Name of the last query as sent; for type 100 it is replaced by the reverse-lookup name,
		/// and ParseResponseAsync reuses it for the TCP retry.
		/// </summary>
		private string queryName = "";

		/// <summary>
		/// Requested record type; 1 is A in the type table below, and 100 is this class's
		/// reverse-lookup request, which goes out as type 12 (PTR).
		/// </summary>
		private int queryType = 1;

		/// <summary>
		/// Written into the recursion-desired bit of each query header.
		/// </summary>
		private bool recursive = true;

		private int requestState = 1;

		/// <summary>
		/// Index into sections used by CurrentSection and GetRecordFieldAsync: 0 answers, 1
		/// authority, 2 additional.
		/// </summary>
		private int currentSection = 0;

		/// <summary>
		/// Response code from the last reply (low four bits of the flags, or the JSON Status), or
		/// 100 when no records were found.
		/// </summary>
		private int statusCode = 0;

		/// <summary>
		/// Text for statusCode; QueryAsync's wait loop treats a non-empty value as a sign that the
		/// reply was processed.
		/// </summary>
		private string statusText = "";

		/// <summary>
		/// Set from the truncation bit of the last binary reply and reported through the
		/// ResponseTruncated setting.
		/// </summary>
		private bool responseTruncated = false;

		/// <summary>
		/// Holds a copy of the binary reply so that ReadName can follow compression pointers to
		/// earlier offsets.
		/// </summary>
		private ByteBuffer responseBuffer = new ByteBuffer();

		/// <summary>
		/// Three record lists filled for each query: 0 answer, 1 authority, 2 additional.
		/// </summary>
		private NameValueList[] sections = new NameValueList[3];

		/// <summary>
		/// True while OnResponse runs for a reply; QueryAsync waits while it is set, so a new query
		/// cannot clear the lists mid-delivery.
		/// </summary>
		private bool inResponseEvent = false;

		/// <summary>
		/// When true, LogProtocol also appends each line to protocolLog, which can be read through
		/// the DNSProtocolLog setting.
		/// </summary>
		private bool protocolLogEnabled = false;

		private ProtocolLog protocolLog = new ProtocolLog();

		private IDnsEventSink eventSink = null;

		/// <summary>
		/// TCP helper used when useTcp is set; Reset creates it and ConnectAsync configures it
		/// before connecting.
		/// </summary>
		private DnsTransport tcpTransport = null;

		/// <summary>
		/// Chooses tcpTransport over the normal send path for the current query; ResolveAsync
		/// recomputes it, and in mode 0 so does each binary reply that has a full header.
		/// </summary>
		private bool useTcp = false;

		/// <summary>
		/// Mode 0 switches to TCP after a truncated reply, mode 2 always uses TCP in ResolveAsync,
		/// and any other value leaves useTcp false.
		/// </summary>
		private int connectionMode = 1;

		/// <summary>
		/// Kind last passed to SelectTransport; 0 leaves transport null, so the wrapper methods use
		/// base class members.
		/// </summary>
		private int transportKind = 0;

		private ITransport transport = null;

		private string dohUrl = "";

		/// <summary>
		/// Together with transportKind 3, the value 2 makes ParseResponseAsync read the reply as
		/// JSON.
		/// </summary>
		private int dohMethod = 0;

		/// <summary>
		/// When true, QueryAsync asks NativeDnsApi for records instead of building a packet; it can
		/// only be enabled where ComponentCore.s() holds.
		/// </summary>
		private bool useNativeApi = false;

		/// <summary>
		/// When true, names for which ByteSegmentFactory.Fb does not hold are converted with
		/// ByteSegmentFactory.r before encoding.
		/// </summary>
		private bool useIdns = false;

		public DnsClient(object owner, object context) : base(owner, context)
		{
			// The owner becomes the event sink only if it implements IDnsEventSink; otherwise
			// OnResponse, FireError and RaiseLog do nothing.
			if (owner is IDnsEventSink)
			{
				this.eventSink = (IDnsEventSink)owner;
			}
			this.Reset();
		}

		public override async Task InitializeAsync()
		{
			this.Reset();
		}

		/// <summary>
		/// Returns every field to its default and builds fresh record lists, a fresh log and a
		/// fresh TCP helper; the constructor and InitializeAsync both call it.
		/// </summary>
		private void Reset()
		{
			this.queryName = "";
			this.queryType = 1;
			this.recursive = true;
			this.requestState = 1;
			this.currentSection = 0;
			this.statusCode = 0;
			this.statusText = "";
			this.responseBuffer = new ByteBuffer();
			this.sections = new NameValueList[3];
			this.inResponseEvent = false;
			this.protocolLogEnabled = false;
			this.protocolLog = new ProtocolLog();
			this.tcpTransport = null;
			this.useTcp = false;
			this.connectionMode = 1;
			this.SelectTransport(0);
			this.hY(60);
			this.dohUrl = "";
			this.dohMethod = 0;
			this.useIdns = false;
			this.tcpTransport = new DnsTransport(this.bcm, this);
			// The lists are created before SetRecursive and ClearResults because ClearResults
			// calls Clear on each entry, and a new array holds only nulls.
			for (int i = 0; i < this.sections.Length; i++)
			{
				this.sections[i] = new NameValueList();
			}
			this.SetRecursive(true);
			this.ClearResults();
			// An ApiException from base.L is swallowed, so it does not make the reset fail.
			try
			{
				base.L(true);
			}
			catch (ApiException)
			{
			}
		}

		/// <summary>
		/// Empties the three lists and the status before each query; the list objects are reused,
		/// not replaced.
		/// </summary>
		private void ClearResults()
		{
			this.statusCode = 0;
			this.statusText = "";
			this.requestState = 1;
			this.responseTruncated = false;
			for (int i = 0; i < this.sections.Length; i++)
			{
				this.sections[i].Clear();
			}
			if (this.protocolLogEnabled)
			{
				this.protocolLog.D(0);
			}
		}

		public override void SetServer(string server)
		{
			if (this.D())
			{
				TaskObserver.F(this.g(false));
			}
			if (!ByteSegmentFactory.Fp(server) && server.ToLower(CultureInfo.InvariantCulture).StartsWith("https://", StringComparison.Ordinal))
			{
				this.dohUrl = server;
				return;
			}
			base.SetServer(server);
		}

		/// <summary>
		/// Returns the list chosen by currentSection; the list is live, so the next query empties
		/// it.
		/// </summary>
		public NameValueList CurrentSection()
		{
			return this.sections[this.currentSection];
		}

		/// <summary>
		/// Reads one field of a record in the current section; index must be in the range 0 to
		/// Count-1, otherwise error 220 is thrown.
		/// </summary>
		public async Task<string> GetRecordFieldAsync(int index, string field)
		{
			NameValueList section = this.CurrentSection();
			if (index < 0 || index >= section.Count)
			{
				throw new ApiException(220, "Invalid record index (out of range).");
			}
			return ByteSegmentFactory.FU(((DnsResourceRecord)section[index]).y(field));
		}

		public void SetConnectionMode(int mode)
		{
			this.connectionMode = mode;
		}

		public void SetQueryType(int type)
		{
			this.queryType = type;
		}

		/// <summary>
		/// Returns the value set by SetQueryType, not a server name; QueryAsync reaches the base
		/// class's GetServerName through a cast.
		/// </summary>
		public new int GetServerName()
		{
			return this.queryType;
		}

		public string GetQueryName()
		{
			return this.queryName;
		}

		public void SetRecursive(bool value)
		{
			this.recursive = value;
		}

		/// <summary>
		/// Returns statusCode from the last query.
		/// </summary>
		public override int GetRetries()
		{
			return this.statusCode;
		}

		public override string GetStatus()
		{
			return this.statusText;
		}

		/// <summary>
		/// Kind 0 clears transport, so each wrapper below falls back to base members. Kind 3
		/// creates a TcpTransport, and any other kind creates a DohTransport that also receives
		/// hY(jV()). Each call replaces the previous transport object.
		/// </summary>
		public void SelectTransport(int kind)
		{
			this.transportKind = kind;
			switch (kind)
			{
			case 0:
				this.transport = null;
				return;
			case 3:
				this.transport = new TcpTransport(this.eventSink, this.bcm, this);
				return;
			default:
				this.transport = new DohTransport(this.eventSink, this.bcm, this);
				((DohTransport)this.transport).hY(this.jV());
				return;
			}
		}

		public int GetTransportKind()
		{
			return this.transportKind;
		}

		public string GetDohUrl()
		{
			return this.dohUrl;
		}

		public int GetDohMethod()
		{
			return this.dohMethod;
		}

		/// <summary>
		/// Runs PrepareAsync for the active path, then also awaits tcpTransport.ji() when TCP is
		/// selected and tcpTransport.jt() holds.
		/// </summary>
		public override async Task ExchangeAsync()
		{
			await this.PrepareAsync();
			if (this.useTcp && this.tcpTransport.jt())
			{
				await this.tcpTransport.ji();
			}
		}

		/// <summary>
		/// Passes count to the base class first and then to the TCP helper, so both paths see it.
		/// </summary>
		internal override async Task SendRequestAsync(int count)
		{
			await base.SendRequestAsync(count);
			await this.tcpTransport.hC(count);
		}

		/// <summary>
		/// Each wrapper from here to PrepareAsync uses transport when SelectTransport has set one,
		/// and the matching base member otherwise.
		/// </summary>
		private bool IsConnected()
		{
			if (this.transport != null)
			{
				return this.transport.ij();
			}
			return this.D();
		}

		private async Task OpenAsync(bool connect)
		{
			if (this.transport != null)
			{
				this.transport.da(connect);
				return;
			}
			await this.g(connect);
		}

		private async Task SendBytesAsync(byte[] data)
		{
			if (this.transport != null)
			{
				await this.transport.dY(data);
			}
			else
			{
				await this.H(data);
			}
		}

		private async Task WaitEventsAsync()
		{
			if (this.transport != null)
			{
				await this.transport.ie();
			}
			else
			{
				await this.jj();
			}
		}

		private void CloseTransport()
		{
			if (this.transport != null)
			{
				this.transport.id();
				return;
			}
			this.dw();
		}

		private async Task PrepareAsync()
		{
			if (this.transport != null)
			{
				await this.transport.ii();
			}
			else
			{
				await this.RefreshAsync();
			}
		}

		/// <summary>
		/// For TCP it returns early if tcpTransport.jt() holds; otherwise it copies jV(), ke() and
		/// kM() into the helper before calling O(true, true). Without TCP it opens the selected
		/// path only when IsConnected reports false.
		/// </summary>
		private async Task ConnectAsync()
		{
			this.LogWarning("Connect to DNS Server: " + this.ke() + ":" + this.kM().ToString(), "Info");
			this.tcpTransport.B((Exception)null);
			if (this.useTcp)
			{
				this.LogDebug("UseTCP is enabled", "Info");
				if (this.tcpTransport.jt())
				{
					this.LogDebug("Already connected", "Info");
					return;
				}
				this.tcpTransport.hY(this.jV());
				this.tcpTransport.JR(this.ke());
				this.tcpTransport.JW(this.kM());
				await this.tcpTransport.O(true, true);
			}
			else if (!this.IsConnected())
			{
				await this.OpenAsync(true);
			}
			else
			{
				this.LogDebug("Already connected", "Info");
			}
		}

		/// <summary>
		/// Used for an empty query name and after replies: calls OpenAsync(false) on the selected
		/// path, then O(false, true) on the TCP helper.
		/// </summary>
		private async Task ResetConnectionAsync()
		{
			await this.OpenAsync(false);
			await this.tcpTransport.O(false, true);
		}

		private async Task QueryAsync(string name)
		{
			// A query started from inside OnResponse would wipe lists that are still being
			// delivered, so this waits in WaitEventsAsync until inResponseEvent clears.
			while (this.inResponseEvent)
			{
				await this.WaitEventsAsync();
			}
			this.ClearResults();
			this.queryName = ByteSegmentFactory.k(name);
			// On the native path AddRecord is passed as the callback, so records land in sections
			// directly; type 100 is rejected with error 223 because reverse-name building exists
			// only on the packet path.
			if (this.useNativeApi)
			{
				if (this.queryType == 100)
				{
					throw new ApiException(223, "Invalid QueryType.");
				}
				try
				{
					NativeDnsApi.I(name, this.queryType, new CDNSAPIDLL.DNSEntryCallback(this.AddRecord));
				}
				catch (Exception ex)
				{
					this.statusCode = 100;
					this.statusText = "Internal error: " + ex.Message;
				}
				// The outcome here depends only on the record counts: any record in any section
				// gives 0 and OK, and none gives 100.
				if (this.sections[0].Count <= 0 && this.sections[1].Count <= 0 && this.sections[2].Count <= 0)
				{
					this.statusCode = 100;
					this.statusText = "No records were found.";
				}
				else
				{
					this.statusCode = 0;
					this.statusText = "OK";
				}
				return;
			}
			// An empty name sends nothing; it only resets the connection and returns.
			if (this.queryName.Length == 0)
			{
				await this.ResetConnectionAsync();
				return;
			}
			// The cast calls the base class's GetServerName, because this class hides that name
			// with a method that returns queryType.
			if (((DnsClient2)this).GetServerName().Length == 0)
			{
				throw new ApiException(224, "Could not determine DNS Server address. Please supply in DNSServer property.");
			}
			await this.ConnectAsync();
			int requestType = this.queryType;
			// Type 100 asks for a reverse lookup: BuildReverseName rewrites the address and the
			// request goes out as type 12.
			if (requestType == 100)
			{
				this.queryName = this.BuildReverseName(this.queryName);
				requestType = 12;
			}
			// With transportKind 3 the request carries id 0.
			if (this.transportKind == 3)
			{
				this.TransactionId = 0;
			}
			// Twelve header bytes: the id high byte then low byte, a flags byte that is 1 when
			// recursion is wanted, a zero flags byte, a question count of 1, and zero answer,
			// authority and additional counts.
			ByteBuffer packet = new ByteBuffer();
			packet.I((byte)((this.TransactionId & 65280) >> 8));
			packet.I((byte)(this.TransactionId & 255));
			packet.I((byte)(this.recursive ? 1 : 0));
			packet.I(0);
			packet.I(0);
			packet.I(1);
			packet.I(0);
			packet.I(0);
			packet.I(0);
			packet.I(0);
			packet.I(0);
			packet.I(0);
			this.LogDebug("Request: id = " + this.TransactionId.ToString() + ", recursive = " + this.recursive.ToString() + ", domain: " + name, "Info");
			byte position = 0;
			byte[] nameBytes = ByteSegmentFactory.FS(this.queryName);
			if (this.useIdns && !ByteSegmentFactory.Fb(this.queryName))
			{
				nameBytes = ByteSegmentFactory.FS(ByteSegmentFactory.r(this.queryName));
			}
			while (position < nameBytes.Length)
			{
				byte labelStart = position;
				while (position < nameBytes.Length && nameBytes[position] != 46)
				{
					position++;
				}
				packet.I((byte)(position - labelStart));
				packet.n(nameBytes, labelStart, position);
				// Skips the dot itself, so a trailing dot adds no empty label before the
				// terminator.
				if (position < nameBytes.Length)
				{
					position++;
				}
			}
			// The zero ends the name, followed by two type bytes with a high byte of 0 and two
			// class bytes holding 1.
			packet.I(0);
			packet.I(0);
			packet.I((byte)requestType);
			packet.I(0);
			packet.I(1);
			// The id advances after each packet and stays within 15 bits: 32767 becomes 32768,
			// which the mask turns into 0.
			this.TransactionId += 1;
			this.TransactionId &= 32767;
			this.CloseTransport();
			this.tcpTransport.dw();
			await this.TransmitAsync(packet.F());
			// When jV() is positive, the call waits until a reply has set statusText and
			// OnResponse has finished; otherwise it returns right after sending.
			if (this.jV() > 0)
			{
				while (this.statusText.Length == 0 || this.inResponseEvent)
				{
					await this.WaitEventsAsync();
				}
			}
		}

		/// <summary>
		/// Callback for the native path. ByteSegmentFactory.cp matches the section name: answer
		/// maps to list 0, authority to list 1, and additional or any other name to list 2.
		/// </summary>
		public void AddRecord(string name, int recordType, int ttl, int dataLength, string section, string field, string value, ArrayList fields)
		{
			int index = 2;
			if (ByteSegmentFactory.cp("additional", section))
			{
				index = 2;
			}
			else if (ByteSegmentFactory.cp("authority", section))
			{
				index = 1;
			}
			else if (ByteSegmentFactory.cp("answer", section))
			{
				index = 0;
			}
			this.sections[index].Add(new DnsResourceRecord(fields, dataLength, name, ttl, recordType));
		}

		/// <summary>
		/// useTcp decides the path for each packet, so a retry after truncation goes through
		/// tcpTransport.
		/// </summary>
		private async Task TransmitAsync(byte[] data)
		{
			if (this.useTcp)
			{
				await this.tcpTransport.U(data);
			}
			else
			{
				await this.SendBytesAsync(data);
			}
		}

		/// <summary>
		/// Public entry for a lookup: useTcp starts each call as false and becomes true only in
		/// connection mode 2, though mode 0 can still switch later when ParseResponseAsync sees
		/// truncation.
		/// </summary>
		public async Task ResolveAsync(string name)
		{
			this.useTcp = false;
			if (this.connectionMode == 2)
			{
				this.useTcp = true;
			}
			await this.QueryAsync(name);
		}

		/// <summary>
		/// Four dot-separated tokens, each passed through ByteSegmentFactory.L, are prepended in
		/// turn, so they come out reversed before in-addr.arpa. Any exception empties text, and the
		/// IPv6 form is tried next.
		/// </summary>
		private string BuildReverseName(string address)
		{
			StringTokenizer tokenizer = new StringTokenizer(address, ".");
			string text = "";
			try
			{
				for (int i = 0; i < 4; i++)
				{
					text = ByteSegmentFactory.L(tokenizer.p()).ToString() + "." + text;
				}
				text += "in-addr.arpa";
			}
			catch (Exception)
			{
				text = "";
			}
			if (text.Length == 0)
			{
				string[] groups = ByteSegmentFactory.n(address, ":", true, true);
				try
				{
					int nonEmpty = 0;
					for (int j = 0; j < groups.Length; j++)
					{
						if (groups[j].Length > 0)
						{
							nonEmpty++;
						}
					}
					for (int k = 0; k < groups.Length; k++)
					{
						string group = groups[k];
						if (group.Length == 0)
						{
							// An empty piece that is neither first nor last stands for the omitted
							// zero groups and expands to 8 - nonEmpty groups of four zero nibbles;
							// an empty first or last piece adds nothing.
							if (k != 0 && k < groups.Length - 1)
							{
								for (int l = 0; l < 8 - nonEmpty; l++)
								{
									text = "0.0.0.0." + text;
								}
							}
						}
						else
						{
							// Each group is padded with leading zeros to four digits, then its
							// digits are prepended one by one, which reverses the nibble order.
							for (int m = 4 - group.Length; m > 0; m--)
							{
								text = "0." + text;
							}
							for (int n = 0; n < group.Length; n++)
							{
								text = group[n].ToString() + "." + text;
							}
						}
					}
					text += "ip6.arpa";
				}
				catch (Exception)
				{
					text = "";
				}
			}
			// If neither form parsed, error 225 names the address.
			if (text.Length == 0)
			{
				throw new ApiException(225, "Could not parse address <" + address + ">.");
			}
			return text;
		}

		/// <summary>
		/// True only when the path exists and its text is exactly "true"; a missing flag counts as
		/// false.
		/// </summary>
		private bool ReadFlag(JsonReader reader, string path)
		{
			return reader.x(path) && reader.T().Equals("true");
		}

		/// <summary>
		/// A missing path yields an empty JsonNode, so later calls work on an empty node rather
		/// than on null.
		/// </summary>
		private JsonNode ReadNode(JsonReader reader, string path)
		{
			if (reader.x(path))
			{
				return reader.q();
			}
			return new JsonNode();
		}

		/// <summary>
		/// Appends each element of records to the list chosen by sectionName. A title other than
		/// the three used by ParseResponseAsync logs the records but stores none. TTL and type pass
		/// through ByteSegmentFactory.FT, and the name through cJ with '.'.
		/// </summary>
		private void AddJsonRecords(JsonNode records, string sectionName)
		{
			if (records.z() <= 0)
			{
				return;
			}
			this.LogProtocol("\t" + sectionName + ":");
			for (int i = 0; i < records.z(); i++)
			{
				JsonNode item = records.cs(i);
				int ttl = (int)ByteSegmentFactory.FT(item.z("TTL").cJ());
				int type = (int)ByteSegmentFactory.FT(item.z("type").cJ());
				DnsResourceRecord record = new DnsResourceRecord(ByteSegmentFactory.cJ(item.z("name").cJ(), new char[]
				{
					'.'
				}), type, ttl, item.z("data").cJ());
				if (sectionName.Equals("ANSWERS"))
				{
					this.sections[0].Add(record);
				}
				else if (sectionName.Equals("AUTHORITY RECORDS"))
				{
					this.sections[1].Add(record);
				}
				else if (sectionName.Equals("ADDITIONAL RECORDS"))
				{
					this.sections[2].Add(record);
				}
				// Record details are logged only when they can be seen: in protocolLog when it is
				// enabled, or when bkf is at least 3, the level that LogDebug uses.
				if (this.protocolLogEnabled || this.bkf >= 3)
				{
					this.LogRecord(record);
				}
			}
		}

		/// <summary>
		/// Decodes one reply into statusCode, statusText and the three lists, then raises
		/// OnResponse. JSON replies are handled first and return early, while binary replies
		/// continue to the connection reset, the TCP retry and ThreadWaiter.T.
		/// </summary>
		public override async Task ParseResponseAsync(byte[] data, string remoteHost, int remotePort)
		{
			if (this.transportKind == 3 && this.dohMethod == 2)
			{
				// The JSON reply is parsed from data and Status becomes statusCode; int.Parse
				// throws on non-numeric text. The AD, TC, RD and RA flags are only logged.
				JsonReader reader = new JsonReader(this, this.bcm);
				reader.B(ByteSegmentFactory.FU(data));
				reader.U(true);
				reader.I(1);
				await reader.pX();
				reader.q("/json/Status");
				this.statusCode = int.Parse(reader.T());
				this.LogProtocol("Go answer:");
				this.LogProtocol("\tHEADER:");
				this.LogProtocol("rcode = " + DnsClient.GetRcodeName(this.statusCode));
				string line = "\t\theader flags: response";
				if (this.ReadFlag(reader, "/json/AD"))
				{
					line += ", answer was verified with DNSSEC";
				}
				if (this.ReadFlag(reader, "/json/TC"))
				{
					line += ", response truncated";
				}
				if (this.ReadFlag(reader, "/json/RD"))
				{
					line += ", recursion desired";
				}
				if (this.ReadFlag(reader, "/json/RA"))
				{
					line += ", recursion available";
				}
				this.LogProtocol(line + ".");
				JsonNode question = this.ReadNode(reader, "/json/Question");
				// A questionKind of 0 is handled as a single question object, and any other value
				// as a list of questions.
				int questionKind = reader.L();
				JsonNode answers = this.ReadNode(reader, "/json/Answer");
				JsonNode additional = this.ReadNode(reader, "/json/Additional");
				JsonNode authority = this.ReadNode(reader, "/json/Authority");
				line = "\t\tquestions = " + question.z().ToString();
				line = line + ", answers = " + answers.z().ToString();
				line = line + ", authority records = " + authority.z().ToString();
				line = line + ", additional = " + additional.z().ToString();
				string name = "";
				if (questionKind == 0)
				{
					name = ByteSegmentFactory.cJ(question.z("name").cJ(), new char[]
					{
						'.'
					});
					line = line + "\t\t" + name + ", type = " + question.z("type").cJ();
					this.LogProtocol(line);
					line = "";
				}
				else
				{
					for (int q = 0; q < question.z(); q++)
					{
						if (q == 0)
						{
							this.LogProtocol(line + "\tQUESTIONS:");
							line = "";
						}
						JsonNode item = question.cs(q);
						name = ByteSegmentFactory.cJ(item.z("name").cJ(), new char[]
						{
							'.'
						});
						line = line + "\t\t" + name + ", type = " + item.z("type").cJ();
						this.LogProtocol(line);
						line = "";
					}
				}
				// A non-zero code is named by GetRcodeName, then an empty answer and additional
				// set overrides it with 100 and "No records were found."; records, including
				// authority ones, are still stored afterwards.
				if (this.statusCode != 0)
				{
					this.statusText = DnsClient.GetRcodeName(this.statusCode);
				}
				if (answers.z() + additional.z() == 0)
				{
					this.statusCode = 100;
					this.statusText = "No records were found.";
				}
				this.AddJsonRecords(answers, "ANSWERS");
				this.AddJsonRecords(authority, "AUTHORITY RECORDS");
				this.AddJsonRecords(additional, "ADDITIONAL RECORDS");
				if (await reader.M("/json/Comment"))
				{
					this.LogProtocol("\tComment: " + reader.T());
				}
				// statusText falls back to OK through the Fp check, after the error and no-records
				// cases above have had their chance to set it.
				if (ByteSegmentFactory.Fp(this.statusText))
				{
					this.statusText = "OK";
				}
				// inResponseEvent brackets the event, so a QueryAsync started from the handler
				// waits.
				this.inResponseEvent = true;
				this.OnResponse(this.TransactionId, name, this.statusCode, this.statusText, false);
				this.inResponseEvent = false;
				return;
			}
			// Any decoding exception is held in pending so the cleanup below still runs; it is
			// rethrown at the end with its original stack trace.
			Exception pending = null;
			try
			{
				ByteBuffer questionName = new ByteBuffer();
				int offset = 0;
				// Replies shorter than the 12-byte header are ignored: no status is set and no
				// event fires.
				if (data.Length >= 12)
				{
					this.LogProtocol("Got answer:");
					this.LogProtocol("\tHEADER:");
					int id = DnsClient.ReadUInt16(data, ref offset);
					int flags = DnsClient.ReadUInt16(data, ref offset);
					// Flag 1024 marks an authoritative answer, 512 marks truncation, the low four
					// bits hold the response code and bits 11 to 14 the opcode. For example, flags
					// 33152 (0x8180) give rcode 0 with no truncation and are logged as response,
					// recursion desired, recursion available.
					int authoritative = (flags & 1024) >> 10;
					this.statusCode = (flags & 15);
					this.responseTruncated = ((flags & 512) == 512);
					// In mode 0 each reply decides useTcp, so a truncated UDP reply triggers the
					// TCP retry below and a complete reply turns TCP off again.
					if (this.connectionMode == 0)
					{
						if ((flags & 512) != 0)
						{
							this.useTcp = true;
						}
						else
						{
							this.useTcp = false;
						}
					}
					this.LogProtocol("\t\topcode = " + DnsClient.GetOpcodeName((flags & 30720) >> 11) + ", id = " + id.ToString() + ", rcode = " + DnsClient.GetRcodeName(this.statusCode));
					this.LogProtocol("\t\theader flags: " + DnsClient.DescribeFlags(flags));
					int questionCount = DnsClient.ReadUInt16(data, ref offset);
					int answerCount = DnsClient.ReadUInt16(data, ref offset);
					int authorityCount = DnsClient.ReadUInt16(data, ref offset);
					int additionalCount = DnsClient.ReadUInt16(data, ref offset);
					this.LogProtocol("\t\tquestions = " + questionCount.ToString() + ", answers = " + answerCount.ToString() + ", authority records = " + authorityCount.ToString() + ", additional = " + additionalCount.ToString() + "\r\n");
					// ReadName walks the copy in responseBuffer, while the fixed fields are read
					// from data at the same offsets.
					this.responseBuffer.F(data, data.Length);
					// Question entries are only logged; questionName keeps the last one, and that
					// name is reported in OnResponse.
					for (int q = 0; q < questionCount; q++)
					{
						offset = this.ReadName(this.responseBuffer, offset, questionName);
						int questionType = DnsClient.ReadUInt16(data, ref offset);
						int questionClass = DnsClient.ReadUInt16(data, ref offset);
						if (q == 0)
						{
							this.LogProtocol("\tQUESTIONS:");
						}
						this.LogProtocol("\t\t" + questionName.U() + ", type = " + DnsClient.GetTypeName(questionType) + ", class = " + DnsClient.GetClassName(questionClass));
					}
					if (this.statusCode != 0)
					{
						this.statusText = DnsClient.GetRcodeName(this.statusCode);
					}
					// Only the answer and authority counts decide "No records were found.";
					// additional records are still parsed and stored.
					if (answerCount + authorityCount == 0)
					{
						this.statusCode = 100;
						this.statusText = "No records were found.";
					}
					int section = 0;
					// Records are assigned by position: the first answerCount go to list 0, the
					// next authorityCount to list 1 and the rest to list 2. At most 256 records
					// are read, whatever the header counts say.
					for (int r = 0; r < answerCount + authorityCount + additionalCount && r < 256; r++)
					{
						ByteBuffer recordName = new ByteBuffer();
						offset = this.ReadName(this.responseBuffer, offset, recordName);
						int recordType = DnsClient.ReadUInt16(data, ref offset);
						// The class field is read and dropped.
						DnsClient.ReadUInt16(data, ref offset);
						// TTL is a big-endian 32-bit value; for example, bytes 00 00 0E 10 give
						// 3600.
						int ttl = (data[offset] & 255) * 256 * 256 * 256 + (data[offset + 1] & 255) * 256 * 256 + (data[offset + 2] & 255) * 256 + (data[offset + 3] & 255);
						offset += 4;
						int length = DnsClient.ReadUInt16(data, ref offset);
						if (r < answerCount)
						{
							section = 0;
						}
						else if (r < answerCount + authorityCount)
						{
							section = 1;
						}
						else if (r < answerCount + authorityCount + additionalCount)
						{
							section = 2;
						}
						this.sections[section].Add(new DnsResourceRecord(data, offset, length, recordName.U(), ttl, recordType));
						// Skipping length bytes of record data moves offset to the next record's
						// name.
						offset += length;
					}
					// The loop condition turns the whole dump off unless protocolLog is enabled or
					// bkf is at least 3.
					for (int s = 0; s < 3 && (this.protocolLogEnabled || this.bkf >= 3); s++)
					{
						if (this.sections[s].Count > 0)
						{
							if (s == 0)
							{
								this.LogProtocol("\tANSWERS:");
							}
							else if (s == 1)
							{
								this.LogProtocol("\tAUTHORITY RECORDS:");
							}
							else if (s == 2)
							{
								this.LogProtocol("\tADDITIONAL RECORDS:");
							}
							for (int e = 0; e < this.sections[s].Count; e++)
							{
								this.LogRecord((DnsResourceRecord)this.sections[s][e]);
							}
						}
					}
					if (ByteSegmentFactory.Fp(this.statusText))
					{
						this.statusText = "OK";
					}
					this.inResponseEvent = true;
					this.OnResponse(id, questionName.U(), this.statusCode, this.statusText, authoritative != 0);
				}
			}
			catch (Exception ex)
			{
				pending = ex;
			}
			// When blx is positive and a status was produced, the connection is reset; an
			// ApiException from that reset is ignored.
			if (this.blx > 0 && this.statusText.Length > 0)
			{
				try
				{
					await this.ResetConnectionAsync();
				}
				catch (ApiException)
				{
				}
			}
			// The flag must be cleared before the retry, or QueryAsync's opening wait would not
			// end while it stays set.
			this.inResponseEvent = false;
			// Automatic mode repeats the same query over TCP after a truncated reply; an
			// ApiException from the retry is passed to this.B instead of propagating.
			if (this.connectionMode == 0 && this.useTcp)
			{
				try
				{
					await this.QueryAsync(this.queryName);
				}
				catch (ApiException ex)
				{
					this.B(ex);
				}
			}
			ThreadWaiter.T(this.bcm);
			if (pending != null)
			{
				ExceptionDispatchInfo.Capture(pending).Throw();
			}
		}

		/// <summary>
		/// Reads two bytes big-endian and advances offset by 2; bytes 0x01 0xBB give 443.
		/// </summary>
		private static int ReadUInt16(byte[] data, ref int offset)
		{
			int value = (data[offset] & 255) * 256 + (data[offset + 1] & 255);
			offset += 2;
			return value;
		}

		/// <summary>
		/// Calls name.J() before decoding and returns the offset just past the name as stored at
		/// offset; for a compressed name that is two bytes after the pointer.
		/// </summary>
		private int ReadName(ByteBuffer packet, int offset, ByteBuffer name)
		{
			name.J();
			return this.ReadNameLabels(packet, offset, name);
		}

		private int ReadNameLabels(ByteBuffer packet, int offset, ByteBuffer name)
		{
			return this.ReadNameLabels(packet, offset, name, offset);
		}

		/// <summary>
		/// segmentStart is where the current run of labels began. A pointer is followed only if it
		/// points strictly before that, so each jump goes backwards and a chain of pointers cannot
		/// recurse forever.
		/// </summary>
		private int ReadNameLabels(ByteBuffer packet, int offset, ByteBuffer name, int segmentStart)
		{
			if (offset >= packet.L())
			{
				return packet.L();
			}
			byte[] bytes = packet.F();
			// A zero length byte ends the name.
			if (bytes[offset] == 0)
			{
				return offset + 1;
			}
			// Either of the top two bits set marks a two-byte pointer whose low 14 bits give an
			// offset in the message; for example, C0 0C points to offset 12, the first name after
			// the header. The result is offset + 2, whatever the target holds.
			if ((bytes[offset] & 192) != 0)
			{
				int pointer = 256 * (bytes[offset] & 63) + (bytes[offset + 1] & 255);
				if (pointer < segmentStart)
				{
					this.ReadNameLabels(packet, pointer, name, pointer);
				}
				return offset + 2;
			}
			// Labels after the first are joined with a dot (46).
			if (name.L() > 0)
			{
				name.I(46);
			}
			name.n(bytes, offset + 1, offset + 1 + bytes[offset]);
			// The next label starts after the length byte and the label bytes.
			return this.ReadNameLabels(packet, offset + 1 + (bytes[offset] & 255), name, segmentStart);
		}

		/// <summary>
		/// Forwards the reply to the event sink; with no sink the reply is still stored but no one
		/// is notified.
		/// </summary>
		public void OnResponse(int requestId, string domain, int code, string description, bool authoritative)
		{
			if (this.eventSink != null)
			{
				this.eventSink.h(requestId, domain, code, description, authoritative);
			}
		}

		public override void FireError(int code, string description)
		{
			if (this.eventSink != null)
			{
				this.eventSink.U(code, description);
			}
		}

		public void RaiseLog(int level, string message, string logType)
		{
			if (this.eventSink != null)
			{
				this.eventSink.l(level, message, logType);
			}
		}

		/// <summary>
		/// Handles the DNS-specific settings by name. For each one, request.H() selects returning
		/// the current value as text; otherwise the new value is taken from request.J() or L() and
		/// "" is returned. Names not matched here go to the base class, as does a ResponseTruncated
		/// request for which H() does not hold.
		/// </summary>
		protected internal override async Task<string> ProcessRequestAsync(CommandRequest request)
		{
			if (request.F("DNSProtocolLog"))
			{
				if (request.H())
				{
					return this.protocolLog.D();
				}
				this.protocolLogEnabled = request.J();
			}
			else if (request.F("ConnectionMode"))
			{
				if (request.H())
				{
					return this.connectionMode.ToString();
				}
				this.connectionMode = request.L();
			}
			else if (request.F("DoHMethod"))
			{
				if (request.H())
				{
					return this.dohMethod.ToString();
				}
				this.dohMethod = request.L();
			}
			else if (request.F("ResponseTruncated") && request.H())
			{
				return this.responseTruncated.ToString();
			}
			else if (request.F("UseIDNs"))
			{
				if (request.H())
				{
					return this.useIdns.ToString();
				}
				this.useIdns = request.J();
			}
			else if (request.F("UseDNSAPIDLL"))
			{
				if (request.H())
				{
					return this.useNativeApi.ToString();
				}
				// Enabling the native path is refused with error 702 unless ComponentCore.s()
				// holds; disabling is always accepted.
				if (!ComponentCore.s() && request.J())
				{
					throw new ApiException(702, "UseDNSAPIDLL is not supported on this operating system.");
				}
				this.useNativeApi = request.J();
			}
			else
			{
				return await base.ProcessRequestAsync(request);
			}
			return "";
		}

		/// <summary>
		/// Every protocol line goes to LogDebug at level 3, and is also added to protocolLog with
		/// CRLF when that log is enabled.
		/// </summary>
		private void LogProtocol(string message)
		{
			if (this.protocolLogEnabled)
			{
				this.protocolLog.eh(message + "\r\n");
			}
			this.LogDebug(message, "Info");
		}

		/// <summary>
		/// Messages whose level is above bkf are dropped; the levels used here are 1 for LogWarning
		/// and 3 for LogDebug.
		/// </summary>
		public void LogMessage(int level, string message, string logType)
		{
			if (level > this.bkf)
			{
				return;
			}
			this.RaiseLog(level, message, logType);
		}

		public void LogWarning(string message, string logType)
		{
			this.LogMessage(1, message, logType);
		}

		public void LogDebug(string message, string logType)
		{
			this.LogMessage(3, message, logType);
		}

		/// <summary>
		/// Logs the record header, then one line per field; it returns this, which the callers here
		/// ignore.
		/// </summary>
		private DnsClient LogRecord(DnsResourceRecord record)
		{
			this.LogProtocol("\t->\t" + record.F());
			this.LogProtocol("\t\ttype\t= " + record.J());
			this.LogProtocol("\t\tttl\t= " + record.E().ToString());
			for (int i = 0; i < record.W(); i++)
			{
				record.D(i);
				this.LogProtocol("\t\t" + record.r() + "\t= " + record.n());
			}
			return this;
		}

		/// <summary>
		/// Opcodes 0 to 2 get names from the DNS header definition; any other value reads UNKNOWN.
		/// </summary>
		private static string GetOpcodeName(int opcode)
		{
			switch (opcode)
			{
			case 0:
				return "QUERY";
			case 1:
				return "IQUERY";
			case 2:
				return "STATUS";
			default:
				return "UNKNOWN";
			}
		}

		/// <summary>
		/// Names for response codes 0 to 5; any other code gives Unknown Error.
		/// </summary>
		private static string GetRcodeName(int rcode)
		{
			switch (rcode)
			{
			case 0:
				return "No error";
			case 1:
				return "Format error";
			case 2:
				return "Server failure";
			case 3:
				return "Name error";
			case 4:
				return "Not implemented";
			case 5:
				return "Refused";
			default:
				return "Unknown Error";
			}
		}

		/// <summary>
		/// Builds the flag text: bit 32768 chooses response or query, then AA, TC, RD and RA add
		/// phrases in that order.
		/// </summary>
		private static string DescribeFlags(int flags)
		{
			string text = ((flags & 32768) != 0) ? "response" : "query";
			if ((flags & 1024) != 0)
			{
				text += ", authoritative answer";
			}
			if ((flags & 512) != 0)
			{
				text += ", response truncated";
			}
			if ((flags & 256) != 0)
			{
				text += ", recursion desired";
			}
			if ((flags & 128) != 0)
			{
				text += ", recursion available";
			}
			return text + ".";
		}

		/// <summary>
		/// Record type numbers from the DNS standard; unlisted numbers give UNKNOWN.
		/// </summary>
		private static string GetTypeName(int type)
		{
			switch (type)
			{
			case 1:
				return "A";
			case 2:
				return "NS";
			case 3:
				return "MD";
			case 4:
				return "MF";
			case 5:
				return "CNAME";
			case 6:
				return "SOA";
			case 7:
				return "MB";
			case 8:
				return "MG";
			case 9:
				return "MR";
			case 10:
				return "NULL";
			case 11:
				return "WKS";
			case 12:
				return "PTR";
			case 13:
				return "HINFO";
			case 14:
				return "MINFO";
			case 15:
				return "MX";
			case 16:
				return "TXT";
			case 17:
				return "RP";
			case 18:
				return "AFSDB";
			case 19:
				return "X25";
			case 20:
				return "ISDN";
			case 21:
				return "RT";
			case 28:
				return "AAAA";
			case 33:
				return "SRV";
			case 35:
				return "NAPTR";
			case 37:
				return "CERT";
			case 38:
				return "A6";
			case 39:
				return "DNAME";
			case 252:
				return "AXFR";
			case 253:
				return "MAILB";
			case 254:
				return "MAILA";
			case 255:
				return "*";
			default:
				return "UNKNOWN";
			}
		}

		/// <summary>
		/// Class numbers; 1 is IN, which every packet built by QueryAsync requests.
		/// </summary>
		private static string GetClassName(int recordClass)
		{
			switch (recordClass)
			{
			case 1:
				return "IN";
			case 2:
				return "CS";
			case 3:
				return "CH";
			case 4:
				return "HS";
			case 255:
				return "*";
			default:
				return "UNKNOWN";
			}
		}
	}
}
