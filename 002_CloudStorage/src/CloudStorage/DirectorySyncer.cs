/*
 * Runs one directory operation on whichever backend the numeric field dyd selects, using a
 * location read from dyb. SyncAsync reads that location directly; CopyAsync first combines its
 * path argument with dyb through q. Cases 0, 8 and 7 split the location into root and folder
 * buffers and drive dyf, dyj or dyq. Cases 1, 3 and 4 in CopyAsync instead split it into container
 * and name. A dyd value with no case, such as 5, runs no branch.
 */
using System;
using System.Threading.Tasks;

namespace CloudStorage {

internal sealed partial class DirectorySyncer : IDirectorySync, ISyncOperation, IStorageClient {

    #region Methods

    private async Task SyncAsync() {
      // Takes its contents from dyb; every branch below reads it through location.x().
      TextBuffer location = new TextBuffer();
      J.Clear();
      location.x(dyb.x());

      switch (dyd) {
        case 0:
        {
          TextBuffer root = new TextBuffer();
          TextBuffer folder = new TextBuffer();
          // The true argument is shared by the root/folder splits, while CopyAsync's
          // container/name splits pass false.
          ComponentSettings.J(location.x(), root, folder, true);
          // When root.F() is zero, the work goes to QD with the cancellation token, and none of
          // the settings below are set or reset.
          if (root.F() == 0) {
            await dyf.QD(cancellationToken);
          } else {
            dyf.D(root.x());
            // W is set to "/" only when C is false; the finally block clears it either way.
            if (!C) {
              dyf.W("/");
            }
            if (folder.F() > 0) {
              // "/" is appended only when folder.mx("/") is false, so a folder that already passes
              // that check gets no second one.
              if (!folder.mx("/")) {
                folder.x("/");
              }
              dyf.L(folder.x());
              dyf.FD(true);
            }
            try {
              // yL always runs at least once; further rounds continue while W applied to QQ()
              // returns a positive number.
              do {
                await dyf.yL();
              } while (W(dyf.QQ()) > 0);
            } finally {
              dyf.L("");
              dyf.FD(false);
              dyf.W("");
            }
          }
          break;
        }
        case 6:
          await dyg.N(location.x(), C);
          break;
        case 11:
          await dyh.ListDirectoryAsync(location.x());
          break;
        case 12:
          await j.v(location.x(), C);
          break;
        case 1:
          await dyi.I(location.x());
          break;
        case 8:
        {
          // Same sequence as case 0, applied to dyj.
          TextBuffer root = new TextBuffer();
          TextBuffer folder = new TextBuffer();
          ComponentSettings.J(location.x(), root, folder, true);
          if (root.F() == 0) {
            await dyj.QD(cancellationToken);
          } else {
            dyj.D(root.x());
            if (!C) {
              dyj.W("/");
            }
            if (folder.F() > 0) {
              if (!folder.mx("/")) {
                folder.x("/");
              }
              dyj.L(folder.x());
              dyj.FD(true);
            }
            try {
              do {
                await dyj.yL();
              } while (W(dyj.QQ()) > 0);
            } finally {
              dyj.L("");
              dyj.FD(false);
              dyj.W("");
            }
          }
          break;
        }
        case 2:
          await dyk.ListAllAsync(location.x());
          break;
        case 3:
          await dyl.PurgeAsync(location.x());
          break;
        case 9:
          await o.w(location.x(), C);
          break;
        case 10:
          await dym.ListStatusAsync(location.x());
          break;
        case 13:
          await dyn.b(location.x(), C);
          break;
        case 14:
          await dyo.V(location.x(), C);
          break;
        case 4:
          await dyp.DrainQueueAsync(location.x());
          break;
        case 7:
        {
          // Same sequence as case 0, applied to dyq.
          TextBuffer root = new TextBuffer();
          TextBuffer folder = new TextBuffer();
          ComponentSettings.J(location.x(), root, folder, true);
          if (root.F() == 0) {
            await dyq.QD(cancellationToken);
          } else {
            dyq.D(root.x());
            if (!C) {
              dyq.W("/");
            }
            if (folder.F() > 0) {
              if (!folder.mx("/")) {
                folder.x("/");
              }
              dyq.L(folder.x());
              dyq.FD(true);
            }
            try {
              do {
                await dyq.yL();
              } while (W(dyq.QQ()) > 0);
            } finally {
              dyq.L("");
              dyq.FD(false);
              dyq.W("");
            }
          }
          break;
        }
      }
    }

    /// <summary>
    /// Builds the target with q from path and dyb, performs the branch for dyd, then passes the
    /// target to dya.E.
    /// </summary>
    private async Task CopyAsync(string path) {
      TextBuffer target = new TextBuffer();
      q(path, dyb.x(), target);

      switch (dyd) {
        case 0:
        {
          TextBuffer root = new TextBuffer();
          TextBuffer folder = new TextBuffer();
          ComponentSettings.J(target.x(), root, folder, true);
          // Unlike SyncAsync, D is given root even when root.F() is zero, and nothing set here is
          // reset afterwards.
          dyf.D(root.x());
          // A folder with F() of zero calls QV; otherwise the folder, with "/" ensured, goes to
          // QZ, and both receive the cancellation token.
          if (folder.F() == 0) {
            await dyf.QV(cancellationToken);
          } else {
            if (!folder.mx("/")) {
              folder.x("/");
            }
            await dyf.QZ(folder.x(), cancellationToken);
          }
          break;
        }
        case 6:
          await dyg.L(target.x());
          break;
        case 11:
          await dyh.CreateDirectoryAsync(target.x());
          break;
        case 12:
          await j.A(target.x());
          break;
        case 1:
        {
          TextBuffer container = new TextBuffer();
          TextBuffer name = new TextBuffer();
          // The false argument splits the target into container and name, and both are passed to
          // dyi.T.
          ComponentSettings.J(target.x(), container, name, false);
          await dyi.T(container.x(), name.x());
          break;
        }
        case 8:
        {
          // Same sequence as case 0, applied to dyj.
          TextBuffer root = new TextBuffer();
          TextBuffer folder = new TextBuffer();
          ComponentSettings.J(target.x(), root, folder, true);
          dyj.D(root.x());
          if (folder.F() == 0) {
            await dyj.QV(cancellationToken);
          } else {
            if (!folder.mx("/")) {
              folder.x("/");
            }
            await dyj.QZ(folder.x(), cancellationToken);
          }
          break;
        }
        case 2:
          await dyk.O(target.x());
          break;
        case 3:
        {
          // Same container/name split as case 1, passed to dyl.MoveAsync.
          TextBuffer container = new TextBuffer();
          TextBuffer name = new TextBuffer();
          ComponentSettings.J(target.x(), container, name, false);
          await dyl.MoveAsync(container.x(), name.x());
          break;
        }
        case 9:
          await o.c(target.x());
          break;
        case 10:
          await dym.MkdirsAsync(target.x());
          break;
        case 13:
          await dyn.k(target.x());
          break;
        case 14:
          await dyo.M(target.x());
          break;
        case 4:
        {
          // Same container/name split as case 1, passed to dyp.FetchResourceAsync.
          TextBuffer container = new TextBuffer();
          TextBuffer name = new TextBuffer();
          ComponentSettings.J(target.x(), container, name, false);
          await dyp.FetchResourceAsync(container.x(), name.x());
          break;
        }
        case 7:
        {
          // Same sequence as case 0, applied to dyq.
          TextBuffer root = new TextBuffer();
          TextBuffer folder = new TextBuffer();
          ComponentSettings.J(target.x(), root, folder, true);
          dyq.D(root.x());
          if (folder.F() == 0) {
            await dyq.QV(cancellationToken);
          } else {
            if (!folder.mx("/")) {
              folder.x("/");
            }
            await dyq.QZ(folder.x(), cancellationToken);
          }
          break;
        }
      }

      // Runs after every branch, and also for a dyd value with no case. It is skipped if the
      // awaited call throws.
      dya.E(target.x());
    }

    #endregion
}

}
