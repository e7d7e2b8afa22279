using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace nsoftware.@async.CloudStorage {
	// The kick-off methods of the hand-written state machines in GoogleDrive.StateMachineBodies.cs, and the fields
	// ListRevisionsStateMachine's part there lacks.
	public partial class GoogleDrive {
		/// <summary>
		/// Each kick-off copies its arguments into a new machine and sets State to -1, the usual
		/// not-yet-started value for an async state machine. It then starts the machine on the
		/// caller's thread.
		/// </summary>
		public Task ListRevisions(string fileId, CancellationToken cancellationToken) {
			var machine = new ListRevisionsStateMachine { Owner = this, cancellationToken = cancellationToken, fileId = fileId, Builder = AsyncTaskMethodBuilder.Create(), State = -1 };
			// Start runs the body synchronously up to its first await that has not completed. Work
			// may therefore already be under way, or done, when the Task is returned.
			machine.Builder.Start(ref machine);
			// This is read after Start. The machine is a class, so Builder here is the same field
			// Start ran with and the one the body completes.
			return machine.Builder.Task;
		}

		public Task ListSharedDrives(CancellationToken cancellationToken) {
			var machine = new ListSharedDrivesStateMachine { Owner = this, cancellationToken = cancellationToken, Builder = AsyncTaskMethodBuilder.Create(), State = -1 };
			machine.Builder.Start(ref machine);
			return machine.Builder.Task;
		}

		public Task MoveResource(string resourceId, string newParentIds, CancellationToken cancellationToken) {
			var machine = new MoveResourceStateMachine { Owner = this, cancellationToken = cancellationToken, resourceId = resourceId, newParentIds = newParentIds, Builder = AsyncTaskMethodBuilder.Create(), State = -1 };
			machine.Builder.Start(ref machine);
			return machine.Builder.Task;
		}

		public Task RemoveParents(string resourceId, string parentIds, CancellationToken cancellationToken) {
			var machine = new RemoveParentsStateMachine { Owner = this, cancellationToken = cancellationToken, resourceId = resourceId, parentIds = parentIds, Builder = AsyncTaskMethodBuilder.Create(), State = -1 };
			machine.Builder.Start(ref machine);
			return machine.Builder.Task;
		}

		public Task RemoveSharedDriveMember(string sharedDriveId, string permissionId, CancellationToken cancellationToken) {
			var machine = new RemoveSharedDriveMemberStateMachine { Owner = this, cancellationToken = cancellationToken, sharedDriveId = sharedDriveId, permissionId = permissionId, Builder = AsyncTaskMethodBuilder.Create(), State = -1 };
			machine.Builder.Start(ref machine);
			return machine.Builder.Task;
		}

		public Task Reset(CancellationToken cancellationToken) {
			var machine = new ResetStateMachine { Owner = this, cancellationToken = cancellationToken, Builder = AsyncTaskMethodBuilder.Create(), State = -1 };
			machine.Builder.Start(ref machine);
			return machine.Builder.Task;
		}

		public Task RestoreResource(string resourceId, CancellationToken cancellationToken) {
			var machine = new RestoreResourceStateMachine { Owner = this, cancellationToken = cancellationToken, resourceId = resourceId, Builder = AsyncTaskMethodBuilder.Create(), State = -1 };
			machine.Builder.Start(ref machine);
			return machine.Builder.Task;
		}

		public Task SendCustomRequest(string httpMethod, string requestPath, string requestBody, CancellationToken cancellationToken) {
			var machine = new SendCustomRequestStateMachine { Owner = this, cancellationToken = cancellationToken, httpMethod = httpMethod, requestPath = requestPath, requestBody = requestBody, Builder = AsyncTaskMethodBuilder.Create(), State = -1 };
			machine.Builder.Start(ref machine);
			return machine.Builder.Task;
		}

		/// <summary>
		/// The stream is stored in the machine like any other argument, because this method's
		/// locals are gone once it returns while the body may still be running.
		/// </summary>
		public Task SetDownloadStream(System.IO.Stream downloadStream, CancellationToken cancellationToken) {
			var machine = new SetDownloadStreamStateMachine { Owner = this, cancellationToken = cancellationToken, downloadStream = downloadStream, Builder = AsyncTaskMethodBuilder.Create(), State = -1 };
			machine.Builder.Start(ref machine);
			return machine.Builder.Task;
		}

		public Task SetUploadStream(System.IO.Stream uploadStream, CancellationToken cancellationToken) {
			var machine = new SetUploadStreamStateMachine { Owner = this, cancellationToken = cancellationToken, uploadStream = uploadStream, Builder = AsyncTaskMethodBuilder.Create(), State = -1 };
			machine.Builder.Start(ref machine);
			return machine.Builder.Task;
		}

		private sealed partial class ListRevisionsStateMachine {
			public int State;
			public AsyncTaskMethodBuilder Builder;
			/// <summary>
			/// These fields are public so the kick-offs above can fill them in an object
			/// initializer. Awaiter and CaughtException stay private to the body.
			/// </summary>
			public CancellationToken cancellationToken;
			public GoogleDrive Owner;
			public string fileId;
			/// <summary>
			/// Holds the pending awaiter across a suspension so the resumed body can get its
			/// result.
			/// </summary>
			private TaskAwaiter Awaiter;
			private global::CloudStorage.ApiException CaughtException;
		}
	}
}
