/*
 * Resolves the mail exchangers for a domain or e-mail address by building a DNS MX query by hand
 * and sending it through the base class. It then parses the reply, keeps the lowest-preference
 * exchange as the result and reports each record to an optional listener. The query id sent is
 * stored in pendingId. The send loop waits while pendingId is nonzero, and OnResultReceived or
 * FireError clears it. So a second query while one is outstanding is refused, and the finally
 * block clears pendingId under a lock on bcm.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace CloudStorage {
internal class DnsClient2 : DnsClientBase {
  /// <summary>
  /// Set to an error or result text by ParseResponseAsync and cleared at the start of each query.
  /// </summary>
  private string status = "";
  /// <summary>
  /// Holds the exchange with the lowest preference from the last successful reply, or is empty.
  /// </summary>
  private string mailServer = "";
  private string lastQuery = "";
  /// <summary>
  /// Id for the next query. It starts at 1 and wraps within 1..32767, skipping 0, because 0 in
  /// pendingId means nothing is outstanding.
  /// </summary>
  protected internal int TransactionId = 1;
  private int pendingId = 0;
  private IDnsListener listener = null;

  /// <summary>
  /// The listener is kept only when the first argument implements IDnsListener; otherwise results
  /// and errors are only stored in fields.
  /// </summary>
  public DnsClient2(Object ignore, Object evd): base(ignore, evd){
    if (ignore is IDnsListener){
      listener = (IDnsListener) ignore;
    }
    Config();
  }

  override public async System.Threading.Tasks.Task InitializeAsync() {
    Config();
  }

  /// <summary>
  /// Resets all query state. The nameserver lookup is skipped under Mono, and the registry is tried
  /// only when GetIP fails: first the Tcpip key, then the MSTCP key. An ApiException during setup
  /// is swallowed.
  /// </summary>
  private void Config() {
    mailServer = "";
    lastQuery = "";
    this.TransactionId = 1;
    this.pendingId = 0;
    this.status = "";
    this.hY(60);

    try {
      // configure dns server
      this.SetTimeout(53);
      if (Type.GetType("Mono.Runtime") == null && !GetIP()) {
        if (!(GetRegDNS("SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters"))) {
          GetRegDNS("System\\CurrentControlSet\\Services\\VxD\\MSTCP");
        }
      }
    }
    catch (ApiException) {
    }
  }

  //Attempt to read the nameserver list from the registry.
  private bool GetRegDNS(string key) {
    if (ComponentCore.s()){
      string dns = NativeDnsApi.A(key);
      if (dns.Length > 0) {
        // The value may hold several servers separated by spaces or commas; only the first is
        // used.
        string[] dnses = dns.Split(new char[]{' ', ','});
        this.SetServer(dnses[0]);
        return true;
      } else {
        return false;
      }
    } else {
      return false;
    }
  }//GetRegDNS

  // Attempt to retrieve the nameserver from the system.
  private bool GetIP() {
    if (ComponentCore.s()){
      string sIP = NativeDnsApi.B();

      if (sIP != null) {
        this.SetServer(sIP);
        return true;
      } else {
        return false;
      }
    } else {
      return false;
    }
  }//GetIP

  public async System.Threading.Tasks.Task QueryMailServersAsync(string query) {
    // An empty or null query clears the state and calls g(false) instead of sending anything, and
    // failures are ignored. RefreshAsync uses this path.
    if (query == null || query.Length == 0){
      this.mailServer = "";
      this.status = "";
      this.pendingId = 0;
      try {
        await this.g(false);
      }
      catch (ApiException) {
      }
    } else {
      if (this.pendingId != 0) {
        throw new ApiException(530, "Busy performing current action.");
      }
      // pendingId is set only when blx is positive. Otherwise the wait loop below exits at once
      // and the reply is handled whenever it arrives.
      if (this.blx > 0) {
        this.pendingId = this.TransactionId;
      }
      this.mailServer = "";
      this.status = "";
      this.lastQuery = query;
      byte[] numQuery;
      int j = query.LastIndexOf('@'); //Account for an email address. 'user@mail.example'
      if (j == -1) {
        j = 0;
      } else {
        j++;
      }
      byte[] bQuery = new byte[13 + query.Length - j + 5];
      int pos = 0;
      bQuery[pos++] = (byte)(this.TransactionId >> 8);
      bQuery[pos++] = (byte)(this.TransactionId & 255);
      // The flags byte 0x01 sets the recursion-desired bit. The next four bytes give one question
      // and zero answer, authority and additional records.
      bQuery[pos++] = (byte) 1;
      bQuery[pos++] = (byte) 0;
      bQuery[pos++] = (byte) 0;
      bQuery[pos++] = (byte) 1;
      bQuery[pos++] = (byte) 0;
      bQuery[pos++] = (byte) 0;
      bQuery[pos++] = (byte) 0;
      bQuery[pos++] = (byte) 0;
      bQuery[pos++] = (byte) 0;
      bQuery[pos++] = (byte) 0;
      numQuery = ByteSegmentFactory.FS(query);
      int i;
      // Each dot-separated label is written as a length byte followed by its bytes. "mail.example"
      // becomes 4 'mail' 7 'example'.
      do { //Copy query data into the appropriate array
        i = query.IndexOf('.', j); // Search for a '.'
        int k;
        if (i == -1) {
          k = query.Length - j;
        } else {
          k = i - j;
        }
        bQuery[pos++] = (byte) k;
        Array.Copy(numQuery, j, bQuery, pos, k);
        pos += k;
        j = i + 1;
      } while (i != -1); //While not done
      bQuery[pos++] = (byte) 0; //string Termination
      bQuery[pos++] = (byte) 0;
      bQuery[pos++] = (byte) 15; //Mail exchanger type of query
      bQuery[pos++] = (byte) 0;
      bQuery[pos++] = (byte) 1; //Internet class
      this.TransactionId = this.TransactionId  + 1;
      // The mask keeps the id within 15 bits. 32767+1 gives 32768, which masks to 0 and is then
      // bumped to 1.
      this.TransactionId &= 32767;
      if (this.TransactionId == 0) {
         this.TransactionId = this.TransactionId + 1;
      }

      long dt;
      int remaining;
      try {
        dt = Clock.D();
        if (!this.D()) {
          await this.g(true);
        }

        await this.H(bQuery);

        while (this.D() && this.pendingId != 0) {
          // The deadline is measured from the start time dt, plus blx*blz. Once it passes, error
          // 201 is thrown and the finally block still clears pendingId.
          remaining = (int) (dt + this.blx * this.blz - Clock.D());
          if (remaining <= 0) {
            throw new ApiException(201, "Timeout.");
          }
          await this.hC(remaining);
        }
      }
      finally {
        lock(this.bcm){
          this.pendingId = 0;
        }
      }
    }
  }

  override protected internal async System.Threading.Tasks.Task RefreshAsync() {
    await QueryMailServersAsync(null);
  }

  public void SetTimeout(int port) {
    TX(port);
  }

  public string GetServerName() {
    return ke();
  }

  virtual public void SetServer(string val) {
    TJ(val);
  }

  virtual public string GetStatus() {
    return this.status;
  }

  //For parsing the domain names returned.
  private int Parse(byte[] bites, int offset, ProtocolLog name) {
    if (offset >= bites.Length) { //Off the end?
      return bites.Length;
    }
    int i = 0; // Set to value of inner offset, if needed
    int jumps = 0; // Number of compression pointers followed
    while (offset < bites.Length && bites[offset] != 0) { //while not the termination of the string
      if ((bites[offset] & 0xc0) > 0) {
        if (offset + 1 >= bites.Length) {
          break;
        }
        if (i == 0){
          i = offset + 2;
        }
        if (++jumps > bites.Length) {
          break;
        }
        offset = ByteSegmentFactory.I(bites, offset, 2) & 0x3fff;
      } else { //Is part of a domain name
        int len = (int) bites[offset];
        if (offset + 1 + len > bites.Length) {
          break;
        }
        if (name.r() > 0) {
          name.eh('.');  // Break up the names with '.' to make it more readable
        }
        name.eh(ByteSegmentFactory.cF(bites, offset + 1, len));
        offset = offset + len + 1;
      }
    }
    if (i > 0) { //Was there a inner offset?
      return i;
    } else {
      return Math.Min(offset + 1, bites.Length);
    }
  } //Parse

  public override async System.Threading.Tasks.Task ParseResponseAsync(byte[] pkt, string address, int sPort) {
    int pos = 0;
    ProtocolLog name;

    name = new ProtocolLog();
    // Replies shorter than the 12-byte header are ignored without notifying anyone.
    if (pkt.Length >= 12) {
      int id = ByteSegmentFactory.I(pkt, 0, 2);
      // The response code is the low 4 bits of the fourth header byte.
      int rcode = pkt[3] & 0x0f;

      pos = 12;
      bool recordFound = false;

      if (rcode != 0) {
        switch(rcode) {
           case 1: //FormErr
             this.status = "Format error";
             break;
           case 2: //ServerErr
             this.status = "Server failure";
             break;
           case 3: //NxDomain
             this.status = "Name error";
             break;
           case 4: //NotImpl
             this.status = "Not implemented";
             break;
           case 5: //Refused
             this.status = "Refused";
             break;
           default:
             this.status = "Unknown Error";
             break;
        }
        pos = this.Parse(pkt, pos, name);
        this.OnResultReceived(id, name.D(), "", 0, 0, rcode, this.status, recordFound);
      } else { //RCode==0 (No Error)
        int qdCount = ByteSegmentFactory.I(pkt, 4, 2);
        int anCount = ByteSegmentFactory.I(pkt, 6, 2);
        int nsCount = ByteSegmentFactory.I(pkt, 8, 2);
        int arCount = ByteSegmentFactory.I(pkt, 10, 2);
        if (anCount == 0) { //ANCOUNT (no results)
          this.status = "No mail servers were found.";
          // An empty answer section is reported with code 100 rather than a DNS rcode.
          this.OnResultReceived(id, name.D(), "", 0, 0, 100, this.status, recordFound);
        } else { //ANCOUNT>0
          int i;
          for (i = 0; i < qdCount; i++){ //Skip question
            // Each question is a name followed by 4 bytes of type and class.
            pos = this.Parse(pkt, pos, name) + 4;
          }
          string best = "";
          int preference = 65535;
          for (i = 0; i < anCount; i++) { //Iterate through answers
            ProtocolLog tbName;
            int myType;
            int myClass;
            int myTtl;
            int myRdlength;

            tbName = new ProtocolLog();
            pos = this.Parse(pkt, pos, tbName);
            // Each answer needs 10 fixed bytes after its name (type, class, TTL, data length); a
            // truncated record stops the loop.
            if (pos + 10 > pkt.Length) {
              break;
            }
            myType = ByteSegmentFactory.I(pkt, pos, 2);
            pos = pos + 2;
            myClass = ByteSegmentFactory.I(pkt, pos, 2);
            pos = pos + 2;
            myTtl= ByteSegmentFactory.I(pkt, pos, 4);
            pos = pos + 4;
            myRdlength = ByteSegmentFactory.I(pkt, pos, 2);
            pos = pos + 2;
            if (myType == 15 /* type mx */ && myClass == 1 /* class in */ && pos + 2 <= pkt.Length) {
              int precedence = ByteSegmentFactory.I(pkt, pos, 2);
              ProtocolLog exchange_sb = new ProtocolLog();
              this.Parse(pkt, pos + 2, exchange_sb);
              // The strict comparison keeps the first exchange among equal preferences. With
              // preferences 10 then 5, the one with 5 is kept.
              if (precedence < preference) {
                preference = precedence;
                best = exchange_sb.D();
              }
              this.OnResultReceived(id, name.D(), exchange_sb.D(), precedence, myTtl, rcode, "OK", recordFound);
            } //Check for Type/class
            // The position advances by the declared data length whatever the record type, so
            // non-MX records are skipped.
            pos = pos + myRdlength;
          } //For each response
          this.mailServer = best;
          this.status = "OK";
        }
      }
    } //valid length
  } //ParseResponseAsync

  public virtual int GetRetries() {
    return 0;
  }

  public virtual void OnResultReceived(int id, string domain, string server, int precedence, int ttl, int code, string description, bool recordFound) {
    // Only the reply whose id matches the outstanding query clears pendingId, which ends the wait
    // loop in QueryMailServersAsync.
    if (id == this.pendingId) {
      this.pendingId = 0;
      ThreadWaiter.T(bcm);
    }
    if (listener != null) {
      listener.j(id, domain, server, precedence, ttl, code, description, recordFound);
    }
  }

  public override void FireError(int code, string description) {
    // Clears pendingId regardless of which query failed.
    this.pendingId = 0;
    if (listener != null) {
      listener.w(code, description);
    }
  }

} //DnsClient2 class
} //NameSpace
