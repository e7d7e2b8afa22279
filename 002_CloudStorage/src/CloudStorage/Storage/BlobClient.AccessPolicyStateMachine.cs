using System;
using System.Runtime.CompilerServices;

namespace CloudStorage {
  internal partial class BlobClient {
    /// <summary>
    /// AccessPolicyStateMachine's list reading: reads the Blob entries of a list reply into
    /// ReportState items added to blobItems, with no events. State 0 resumes the container-name read
    /// (Flag01), state n (1..) resumes property step n-1 of the entry at Index; Request holds the
    /// entry's path, Response the container name, Offset/Limit the step and the step count, and
    /// Flag02.. whether each property was present.
    /// </summary>
    private sealed partial class AccessPolicyStateMachine {
      /// <summary>
      /// Step n reads Paths[n]. Keep and Read switch on the same index, so reordering or inserting
      /// here shifts every flag and setter.
      /// </summary>
      private static readonly string[] Paths = {
        "/Properties/AccessTier", "/Properties/AccessTierChangeTime", "/Properties/AccessTierInferred", "/Properties/ArchiveStatus",
        "/Properties/Cache-Control", "/Properties/Content-Disposition", "/Properties/Content-Encoding", "/Properties/Content-Language",
        "/Properties/Content-Length", "/Properties/Content-MD5", "/Properties/Content-Type", "/Properties/Creation-Time",
        "/Properties/Etag", "/Properties/LeaseStatus", "/Properties/LeaseDuration", "/Properties/LeaseState",
        "/Properties/RemainingRetentionDays", "/Properties/Last-Modified", "/Name", "/Properties/x-ms-blob-sequence-number",
        "/Snapshot", "/Deleted", "/Properties/DeletedTime", "/Properties/BlobType", "/Properties/ResourceType"
      };

      void IAsyncStateMachine.MoveNext() {
        int type = this.State;
        try {
          TaskAwaiter<bool> awaiter = default(TaskAwaiter<bool>);
          // A negative State means a first call. 0 and up mean a resume, with the awaiter stored
          // in Awaiter.
          bool resumed = type >= 0;
          if (resumed) {
            awaiter = this.Awaiter;
            this.Awaiter = new TaskAwaiter<bool>();
            this.State = -1;
          } else {
            this.Response = new TextBuffer();
            awaiter = this.Client.ReadAttributeAsync("/EnumerationResults", "ContainerName", this.Response).GetAwaiter();
            if (!awaiter.IsCompleted) {
              Suspend(0, awaiter);
              return;
            }
          }
          // Reached both when the read finished at once and when resuming state 0.
          if (!resumed || type == 0) {
            this.Flag01 = awaiter.GetResult();
            // Without a ContainerName attribute the entries take the container setting.
            if (!this.Flag01)
              this.Response.x(this.Client.containerName2.x());
            // No Blobs element gives Count 0, so no item is added.
            this.Count = this.Client.ihk.Select("/EnumerationResults/Blobs") ? this.Client.D() : 0;
            this.Index = 1;
            this.Offset = 0;
            // 25 steps, so suspended states run 1..25 and 0 stays free for the container-name
            // read.
            this.Limit = Paths.Length;
            resumed = false;
          }
          // resumed re-enters mid-entry. Request and BlobInfo kept their values in fields across
          // the await, so the entry is not selected again.
          while (resumed || this.Index <= this.Count) {
            if (!resumed && this.Offset == 0) {
              this.Client.I("/EnumerationResults/Blobs", this.Index);
              // BlobPrefix entries (and anything else) are not blobs.
              if (this.Client.s("Blob", this.Client.g()) != 0) {
                this.Index++;
                continue;
              }
              this.Request = new TextBuffer();
              this.Request.E(this.Client.q());
              this.BlobInfo = new ReportState();
              // Every item carries the container name, taken from the reply or from the client
              // setting.
              this.BlobInfo.SetNotes(this.Response.x());
            }
            while (resumed || this.Offset < this.Limit) {
              if (!resumed) {
                awaiter = this.Client.TrySelectAsync(this.Request.x(), Paths[this.Offset]).GetAwaiter();
                if (!awaiter.IsCompleted) {
                  Suspend(this.Offset + 1, awaiter);
                  return;
                }
              }
              resumed = false;
              bool found = awaiter.GetResult();
              // The flag is set even when the element is missing. Only Read is skipped, so that
              // setter is never called.
              Keep(this.Offset, found);
              if (found)
                Read(this.Offset);
              this.Offset++;
            }
            // An item is added only after all steps. A failure mid-entry leaves it out, but
            // earlier items stay in blobItems.
            this.Client.blobItems.Add(this.BlobInfo);
            this.BlobInfo = null;
            this.Request = null;
            this.Offset = 0;
            this.Index++;
          }
        }
        catch (Exception ex) {
          this.State = -2;
          this.Request = null;
          this.Response = null;
          this.BlobInfo = null;
          this.Builder.SetException(ex);
          return;
        }
        this.State = -2;
        this.Response = null;
        this.Builder.SetResult();
      }

      /// <summary>
      /// Nothing to store: the machine is a class, so the builder already refers to this instance.
      /// </summary>
      void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) {
      }

      private void Suspend(int state, TaskAwaiter<bool> awaiter) {
        // State and Awaiter are set before registering, because the continuation may run as soon
        // as it is registered.
        this.State = state;
        this.Awaiter = awaiter;
        AccessPolicyStateMachine stateMachine = this;
        this.Builder.AwaitUnsafeOnCompleted<TaskAwaiter<bool>, AccessPolicyStateMachine>(ref awaiter, ref stateMachine);
      }

      /// <summary>Whether property step had its element.</summary>
      private void Keep(int step, bool found) {
        // Step n sets Flag(n+2). Step 24 and anything past it land in Flag26.
        switch (step) {
          case 0: Flag02 = found; break;
          case 1: Flag03 = found; break;
          case 2: Flag04 = found; break;
          case 3: Flag05 = found; break;
          case 4: Flag06 = found; break;
          case 5: Flag07 = found; break;
          case 6: Flag08 = found; break;
          case 7: Flag09 = found; break;
          case 8: Flag10 = found; break;
          case 9: Flag11 = found; break;
          case 10: Flag12 = found; break;
          case 11: Flag13 = found; break;
          case 12: Flag14 = found; break;
          case 13: Flag15 = found; break;
          case 14: Flag16 = found; break;
          case 15: Flag17 = found; break;
          case 16: Flag18 = found; break;
          case 17: Flag19 = found; break;
          case 18: Flag20 = found; break;
          case 19: Flag21 = found; break;
          case 20: Flag22 = found; break;
          case 21: Flag23 = found; break;
          case 22: Flag24 = found; break;
          case 23: Flag25 = found; break;
          default: Flag26 = found; break;
        }
      }

      /// <summary>Reads the selected element of property step into BlobInfo (as the list parse does).</summary>
      private void Read(int step) {
        BlobClient c = this.Client;
        ReportState item = this.BlobInfo;
        // Every step reads the text first. The bool, long and int steps read again through their
        // own calls.
        string text = c.O();
        switch (step) {
          case 0: item.SetTitle(text); break;
          case 1: item.SetDescription(text); break;
          case 2: item.SetActive(c.ReadBool()); break;
          case 3: item.SetCategory(text); break;
          case 4: item.SetLabel(text); break;
          case 5: item.SetSource(text); break;
          case 6: item.SetTarget(text); break;
          case 7: item.SetOwner(text); break;
          case 8: item.SetTimestamp(c.ReadLong()); break;
          case 9: item.SetLocation(text); break;
          case 10: item.SetReference(text); break;
          case 11: item.SetSummary(text); break;
          case 12: item.SetTag(text); break;
          case 13: item.SetDeleted(c.s("locked", text) == 0); break;
          case 14: item.SetHidden(c.s("infinite", text) == 0); break;
          case 15: item.SetPriority(c.ParseLeaseState(text)); break;
          case 16: item.SetRank(c.ReadInt()); break;
          case 17: item.SetPath(c.EncodeMetadataValue(text, "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", c.dateFormat)); break;
          case 18: item.SetCode(text); break;
          case 19: item.SetDuration(c.ReadLong()); break;
          case 20: item.SetUri(text); break;
          case 21: item.SetLocked(c.ReadBool()); break;
          case 22: item.SetVersion(text); break;
          case 23: item.SetLevel(c.ParseBlobType(text)); break;
          default: item.SetComment(text); break;
        }
      }
    }
  }
}
