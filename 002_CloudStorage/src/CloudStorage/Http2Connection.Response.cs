/*
 * Parses an HTTP/1.x response as a state machine fed one piece of input at a time. fjz holds the
 * phase (0 waiting for the status line, 1 headers, 2 body, 3 done), fka the body framing (1
 * counted length, 2 chunk-size line, 3 chunk data, 4 trailers, 5 the two bytes after a chunk) and
 * fkc the bytes still owed. u walks the status line and headers, then the body and trailers, and
 * routes body bytes to fmh or to k according to fkb. After each body piece X decides how much
 * input to request next. WriteResponseEvent takes already-split header, status, body and end
 * events and applies the same header and body handling.
 */
using nsoftware.CloudStorage;
using System.Net.Sockets;
using System;
using CloudStorage;

namespace CloudStorage
{
  internal partial class Http2Connection : TransportBase
  {
    /// <summary>
    /// Handles one input unit: a header or chunk-size line (empty when the headers or trailers end)
    /// or a run of body bytes, with its length taken from bvt when Og is set and otherwise from
    /// data.Length.
    /// </summary>
    private async System.Threading.Tasks.Task u(
      bool isFinal,
      int size,
      byte[] data)
    {
      int length = this.Og ? this.bvt : data.Length;
      // When both version fields are "2.0", the bytes are handed to the frame writer and none of
      // the HTTP/1.x parsing below runs.
      if (this.flb.Equals("2.0") && this.C.Equals("2.0"))
      {
        await this.flu.WriteFrameAsync(data, length, isFinal);
      }
      else
      {
        switch (this.fjz)
        {
          case 1:
            // A non-empty line during the header phase is one header; it is appended to fmg, split
            // into name and value, and passed to M.
            if (length > 0)
            {
              this.fmg.v(data, 0, length).S(ComponentCore.H);
              string header = ByteSegmentFactory.cF(data, 0, length);
              string name = HeaderParser.k(header);
              string value = HeaderParser.T(header);
              if (!this.fmq)
                this.V(header, "ResponseHeaders");
              this.M(name, value);
              break;
            }
            // An empty line ends the headers, so the status line and all collected headers are
            // logged together at this point.
            if (this.fmq)
              this.FireLog(3, this.fla + "\r\n" + this.fmg.U() + "\r\n", "ResponseStatusLineAndHeaders");
            try
            {
              // An empty status line, or a 1xx status other than 101, is an interim response; the
              // phases reset to 0 and Jo(false) restarts reading so the final status line is
              // parsed next.
              if (this.fla.Length == 0 || this.cb(this.fla).StartsWith("1", StringComparison.Ordinal) && !this.cb(this.fla).StartsWith("101", StringComparison.Ordinal))
              {
                this.fka = 0;
                this.fjz = 0;
                await this.Jo(false);
                break;
              }
            }
            catch (ApiException ex)
            {
              this.t(ex);
            }
            int statusCode = int.Parse(this.cb(this.fla).Trim());
            // flg is set for 401 and 407 unless fkj is set; while it is set, body bytes are still
            // consumed but no data event is raised through b.
            this.flg = (statusCode == 401 || statusCode == 407) && !this.fkj;
            // A body is expected unless fka is 1 with zero bytes owed, or the status is 204, 304
            // or 101; for example, Content-Length 0 with status 200 goes to the no-body branch
            // below.
            if ((this.fka != 1 || this.fkc != 0L) && statusCode != 204 && statusCode != 304 && statusCode != 101)
            {
              this.fjz = 2;
              if (this.fks.Length == 0)
              {
                bool hasBody = base.H();
                // Statuses other than 200, 201 and 206 keep the body out of the k path unless flz
                // is non-empty; fkb becomes 1 instead, so the bytes go to fmh.
                if (statusCode != 200 && statusCode != 201 && statusCode != 206 && this.flz.Length == 0)
                  hasBody = false;
                if (hasBody)
                {
                  this.fkb = 2;
                  if (base.x.Length != 0)
                  {
                    try
                    {
                      this.H(this.z());
                    }
                    catch (ApiException ex)
                    {
                      this.B((Exception) ex);
                      this.t(ex);
                    }
                  }
                }
                else
                  this.fkb = 1;
                this.FireStartTransfer(1);
              }
              // For chunked framing nothing is requested here, because the next input must be the
              // chunk-size line.
              if (this.fka == 2)
                break;
              // A counted body requests only the bytes still owed when that is less than ta(), and
              // otherwise ta() bytes.
              if (this.fka == 1 && this.fkc < (long) this.ta())
                await this.UpdateResponseStateAsync(false, this.fkc);
              else
                await this.UpdateResponseStateAsync(false, (long) this.ta());
              break;
            }
            // With no body the response completes at once, and StartTransfer is still raised for
            // an empty counted body when fki is set.
            if (this.fka == 1 && this.fkc == 0L && this.fki)
              this.FireStartTransfer(1);
            this.fjz = 3;
            await this.UpdateResponseStateAsync(true, 0L);
            break;
          case 2:
            // A chunk-size line: text after ';' is dropped before the hex parse, so "1a;ext=1"
            // gives 26 bytes owed; a size of 0 moves on to the trailers.
            if (this.fka == 2 && isFinal)
            {
              if (length > 0)
              {
                try
                {
                  string str = ByteSegmentFactory.cF(data, 0, length).Trim();
                  if (this.fmv >= 3 && !this.fmq)
                    this.V(str, "ResponseBody");
                  int pos = str.IndexOf(";", StringComparison.Ordinal);
                  if (pos > 0)
                    str = ByteSegmentFactory.cc(str, 0, pos);
                  this.fkc = this.y(str, 16);
                  if (this.fkc == 0L)
                  {
                    this.fka = 4;
                  }
                  else
                  {
                    this.fka = 3;
                    await this.UpdateResponseStateAsync(false, this.fkc);
                  }
                }
                catch (ApiException ex)
                {
                  // If the size cannot be parsed, O(false, false) is attempted with its own
                  // failure ignored, and the original error is reported through B.
                  try
                  {
                    await this.O(false, false);
                  }
                  catch (ApiException)
                  {
                  }
                  this.B((Exception) ex);
                }
              }
              else
              {
                // An empty line where a chunk size is required is reported as error 164.
                ApiException error = new ApiException(164, "Illegal or missing hexadecimal sequence in chunked-encoding.");
                this.FireError(error.c(), error.J());
                this.B((Exception) error);
              }
              break;
            }
            // Trailer lines are handled like headers but go to z, and only when fks is empty; the
            // empty line ends the response.
            if (this.fka == 4)
            {
              if (length > 0)
              {
                this.fmg.v(data, 0, length).S(ComponentCore.H);
                string header = ByteSegmentFactory.cF(data, 0, length);
                string name = HeaderParser.k(header);
                string value = HeaderParser.T(header);
                this.V("Header: " + header, "ResponseHeaders");
                if (this.fks.Length == 0)
                  this.z(name, value);
                break;
              }
              this.fjz = 3;
              break;
            }
            if (this.fka == 5)
            {
              // Collects the two bytes that must follow chunk data into fmi. With fkc at 2, a
              // one-byte input leaves fkc at 1 and is stored at index 0; the next one leaves it at
              // 0 and lands at index 1.
              this.fkc -= (long) Math.Min(length, this.fkc);
              if (length == 1)
                this.fmi[1 - (int) this.fkc] = data[0];
              else if (length > 1)
              {
                this.fmi[0] = data[0];
                this.fmi[1] = data[1];
              }
              await this.X();
              break;
            }
            // i counts raw bytes taken from the framing, clamped to fkc, so extra input past the
            // end of a counted body or chunk does not push fkc below zero.
            if (this.fks.Length == 0)
            {
              int i = length;
              if (this.fka == 3 || this.fka == 1)
              {
                i = (int) Math.Min((long) i, this.fkc);
                this.fkc -= (long) i;
              }
              if (this.fmp.U() != null)
              {
                // When fmp.F returns false, it has produced no output for this input, so only the
                // next read is scheduled.
                if (!this.fmp.F(data, 0, length))
                {
                  await this.X();
                  break;
                }
                data = this.fmp.y();
                length = this.fmp.k();
                if (!this.Og && data.Length != length)
                  data = this.fmp.H();
              }
              // h adds the raw byte count and o the size after fmp, so the two can differ when fmp
              // is active.
              this.h += i;
              this.o += data.Length;
              if (this.fmv >= 3 && length > 0)
                this.V(ByteSegmentFactory.cl(data, length), "ResponseBody");
              if (this.fkb == 1)
              {
                i = length;
                // When fmc is positive it caps how many bytes fmh keeps, so only the room left
                // (fmc minus fmh.L()) is copied.
                if (this.fmc > 0L)
                  i = Math.Min(i, (int) (this.fmc - this.fmh.L()));
                if (i > 0)
                  this.fmh.v(data, 0, i);
                if (this.Og)
                  this.fmw = length;
                if (!this.flg && length > 0)
                  await this.b(1, this.h, data);
              }
              else if (this.fkb == 2)
              {
                try
                {
                  await this.k(data, 0, length, ComponentCore.bbs);
                  if (!this.flg && length > 0)
                    await this.b(1, this.h, ComponentCore.bbs);
                }
                catch (ApiException ex)
                {
                  // After a write failure fkb is 0, so later body bytes are neither buffered nor
                  // written.
                  this.fkb = 0;
                  this.B((Exception) ex);
                  this.t(ex);
                }
              }
            }
            else
            {
              // With fks set, the body is only counted and logged and fkc is kept in step so that
              // X still finds the end.
              if (this.fka == 3 || this.fka == 1)
                this.fkc -= (long) Math.Min((long) length, this.fkc);
              this.h += length;
              this.o += length;
              if (this.fmv >= 3)
                this.V(ByteSegmentFactory.cl(data, length), "ResponseBody");
            }
            await this.X();
            break;
        }
      }
    }

    /// <summary>
    /// kind 0 is one header (a NameValueList of name and value), 1 the end of the headers, 2 a
    /// block of body bytes and 3 the end of the response.
    /// </summary>
    internal async System.Threading.Tasks.Task WriteResponseEvent(int kind, object value)
    {
      if (kind == 0)
      {
        string name = (string) ((NameValueList) value)[0];
        string headerValue = (string) ((NameValueList) value)[1];
        byte[] bytes = ByteSegmentFactory.FH(name + ":" + headerValue);
        this.fmg.U(bytes).S(ComponentCore.H);
        if (this.fmv >= 3)
          this.V(ByteSegmentFactory.FE(bytes), "ResponseHeaders");
        this.M(name, headerValue);
      }
      else if (kind == 1)
      {
        this.Q("Response: " + this.fla, "Info");
        int statusCode = int.Parse(this.cb(this.fla).Trim());
        this.flg = (statusCode == 401 || statusCode == 407) && !this.fkj;
        // The no-body case sets the phase to 3 but does not return, so the body-target selection
        // below still runs; here only 200 and 206 keep the body on the k path without flz.
        if (!((this.fka != 1 || this.fkc != 0L) && statusCode != 204 && statusCode != 304) || statusCode == 101)
        {
          if (this.fka == 1 && this.fkc == 0L && this.fki)
            this.FireStartTransfer(1);
          this.fjz = 3;
        }
        if (this.fks.Length == 0)
        {
          bool hasBody = base.H();
          if (statusCode != 200 && statusCode != 206 && this.flz.Length == 0)
            hasBody = false;
          if (hasBody)
          {
            this.fkb = 2;
            if (base.x.Length != 0)
            {
              try
              {
                this.H(this.z());
              }
              catch (ApiException ex)
              {
                this.B((Exception) ex);
                this.t(ex);
              }
            }
          }
          else
            this.fkb = 1;
          this.FireStartTransfer(1);
        }
      }
      else if (kind == 2)
      {
        byte[] body = (byte[]) value;
        if (this.fks.Length == 0)
        {
          int originalLength = body.Length;
          int length = body.Length;
          if (this.fmp.U() != null)
          {
            this.fmp.F(body, 0, body.Length);
            body = this.fmp.y();
            length = this.fmp.k();
            if (!this.Og && body.Length != length)
              body = this.fmp.H();
          }
          if (this.fmv >= 3)
            this.V(ByteSegmentFactory.cl(body, length), "ResponseBody");
          this.h += originalLength;
          // o adds the length after fmp only when fmp is active and produced bytes; otherwise it
          // adds the raw length, while h always adds the raw length.
          this.o += this.fmp.U() != null && length > 0 ? length : originalLength;
          if (this.fkb == 1)
          {
            int count = length;
            if (this.fmc > 0L)
              count = Math.Min(count, (int) (this.fmc - this.fmh.L()));
            if (count > 0)
              this.fmh.v(body, 0, count);
            if (this.Og)
              this.fmw = length;
            if (!this.flg && length > 0)
              await this.b(1, this.h, body);
          }
          else if (this.fkb == 2)
          {
            try
            {
              await this.k(body, 0, length, ComponentCore.bbs);
              if (!this.flg && length > 0)
                await this.b(1, this.h, ComponentCore.bbs);
            }
            catch (ApiException ex)
            {
              this.fkb = 0;
              this.B((Exception) ex);
              this.t(ex);
            }
          }
        }
        else
        {
          this.h += body.Length;
          this.o += body.Length;
        }
      }
      else if (kind == 3)
      {
        // Phase 4 is used only here; it marks the end of the response, and the logged size comes
        // from xF().
        this.fjz = 4;
        this.Q("Response Received", "Info");
        this.Fc("Response:" + this.fla + ", " + this.xF().Length.ToString() + " Bytes Transferred");
        this.FireEndTransfer(1);
      }
    }

    /// <summary>
    /// Runs after each body piece. While fkc is non-zero it requests exactly fkc when that is below
    /// ta() and otherwise leaves the request unchanged; at zero it moves to the next framing step.
    /// </summary>
    private async System.Threading.Tasks.Task X()
    {
      switch (this.fka)
      {
        case 3:
          if (this.fkc != 0L)
          {
            if (this.fkc >= this.ta())
              break;
            await this.UpdateResponseStateAsync(false, this.fkc);
            break;
          }
          // A finished chunk must be followed by two terminator bytes, so fmi is reset and exactly
          // 2 bytes are requested.
          this.fka = 5;
          this.fkc = 2L;
          this.fmi = new byte[2];
          await this.UpdateResponseStateAsync(false, 2L);
          break;
        case 1:
          if (this.fkc != 0L)
          {
            if (this.fkc >= this.ta())
              break;
            await this.UpdateResponseStateAsync(false, this.fkc);
            break;
          }
          // A counted body is complete once fkc reaches zero, and the phase becomes 3.
          this.fjz = 3;
          await this.UpdateResponseStateAsync(true, 0L);
          break;
        case 5:
          if (this.fkc != 0L)
          {
            if (this.fkc >= this.ta())
              break;
            await this.UpdateResponseStateAsync(false, this.fkc);
            break;
          }
          // The two bytes after chunk data must match ComponentCore.H; if they differ, error 164
          // is reported but parsing still goes back to reading a chunk-size line.
          if (!ByteBuffer.U(this.fmi, ComponentCore.H))
          {
            ApiException error = new ApiException(164, "Malformed encoding found in chunked-encoding.");
            this.FireError(error.c(), error.J());
            this.B((Exception) error);
          }
          this.fka = 2;
          await this.UpdateResponseStateAsync(true, 0L);
          break;
      }
    }
  }
}
