/*
 * Wraps a native callback file system driver as a designer Component. A storage is created through
 * Module1, media is mounted by registering this object as its callbacks, and mounting points,
 * icons, caches and per-process access rules are set through further Module1 calls. mStorageID
 * holds the driver's storage id, or UInt32.MaxValue when there is none, and CheckActive and
 * CheckInactive test that sentinel: configuration properties and most handlers are set before
 * CreateStorage, and most operations only work after it. The usual order is CreateStorage,
 * MountMedia, AddMountingPoint, and finally DeleteStorage, which Dispose also runs. While mounted,
 * requests reach ServeRequest, which calls the given handler and turns its outcome into a numeric
 * status.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Design;
using System.Security.Authentication;
using System.Runtime.ExceptionServices;

namespace CallbackFS
{
    [ToolboxBitmap(typeof(CallbackFileSystem))]
    [ToolboxItem(true)]
	public partial class CallbackFileSystem : Component
    {
        #region Consts

        public const short MAX_SHORT_NAME_LENGTH = 12;

        /// <summary>
        /// Single-bit storage flags, combined with OR into StorageCharacteristics, which
        /// CreateStorage casts to uint and hands to the driver.
        /// </summary>
        public const uint scFloppyDiskette = 1;
        public const uint scReadOnlyDevice = 2;
        public const uint scWriteOnceMedia = 8;
        public const uint scRemovableMedia = 16;
        public const uint scShowInEjectionTray = 16384;
        public const uint scAllowEjection = 32768;

        /// <summary>
        /// Single-bit flags naming driver modules; the redirector and mount notifier bits sit in
        /// the high word, apart from the driver bit.
        /// </summary>
        public const uint CBFS_MODULE_DRIVER = 0x00000001;
        public const uint CBFS_MODULE_NET_REDIRECTOR_DLL = 0x00010000;
        public const uint CBFS_MODULE_MOUNT_NOTIFIER_DLL = 0x00020000;

        /// <summary>
        /// Single-bit flags for a mounting point's kind, as returned in GetMountingPoint's Flags
        /// and passed back to the three-argument DeleteMountingPoint.
        /// </summary>
        public const uint CBFS_SYMLINK_SIMPLE = 0x00010000;
        public const uint CBFS_SYMLINK_MOUNT_MANAGER = 0x00020000;
        public const uint CBFS_SYMLINK_NETWORK = 0x00040000;
        public const uint CBFS_SYMLINK_LOCAL = 0x10000000;

        /// <summary>
        /// Network mounting point options in the low four bits, which do not overlap the kind bits
        /// above.
        /// </summary>
        public const uint CBFS_SYMLINK_NETWORK_ALLOW_MAP_AS_DRIVE = 0x00000001;
        public const uint CBFS_SYMLINK_NETWORK_HIDDEN_SHARE = 0x00000002;
        public const uint CBFS_SYMLINK_NETWORK_READ_NETWORK_ACCESS = 0x00000004;
        public const uint CBFS_SYMLINK_NETWORK_WRITE_NETWORK_ACCESS = 0x00000008;

        #endregion

        #region Typedefs
        
        #endregion

        #region Fields

        /// <summary>
        /// Driver id of the current storage. UInt32.MaxValue means no storage exists, and
        /// CheckActive, CheckInactive, StoragePresent and DeleteStorage all hinge on that sentinel.
        /// </summary>
        private uint mStorageID;
        private CbFsStorageType mStorageType;
        /// <summary>
        /// Starts as removable media.
        /// </summary>
        private Int32 mStorageCharacteristics = (int)scRemovableMedia;
        private bool mSerializeCallbacks = false;
		/// <summary>
		/// Address of the driver's CBFS_VCB for the most recent request ServeRequest handled.
		/// GetOriginatorToken and ResetTimeout read it, so they act on that request; the VCB
		/// property can also overwrite it.
		/// </summary>
		private IntPtr mVCB = System.IntPtr.Zero;
		/// <summary>
		/// Every setter for these settings runs CheckInactive, so they can change only while no
		/// storage exists.
		/// </summary>
		private uint mThreadPoolSize = 65535;
		private bool mCallAllOpenCloseCallbacks = false;
		private bool mProcessRestrictions = false;
		private bool mShortFileNameSupport = false;
		private uint mMaxFileNameLength = 260;
		private uint mMaxFilePathLength = 32767;
		/// <summary>
		/// SectorSize accepts only multiples of 512 from 512 to 4096.
		/// </summary>
		private uint mSectorSize = 512;
		private Object mTag;
		/// <summary>
		/// Native event handle created by CreateStorage and closed by DeleteStorage; null when no
		/// storage holds one.
		/// </summary>
		private unsafe void *mStorageDestroyedEvent = null;
		/// <summary>
		/// These flags and mProcessRestrictions keep the last requested value even while nothing is
		/// mounted, so MountMedia can send them to the driver after registering.
		/// </summary>
		private bool mDisableMetaDataCache = false;
		private bool mDisableFileCache = false;
		private bool mUseFileCreationFlags = false;
		/// <summary>
		/// Static, so one registration key is shared by every instance in the process.
		/// </summary>
		private static String mLicenseKey = String.Empty;

        #region EventHandlers

		/// <summary>
		/// Handler delegates for driver requests, set through the On* properties; most of their
		/// setters refuse changes while a storage exists.
		/// </summary>
		private CbFsMountEvent mOnMount;
		private CbFsUnmountEvent mOnUnmount;
		private CbFsGetVolumeSizeEvent mOnGetVolumeSize;
		private CbFsGetVolumeLabelEvent mOnGetVolumeLabel;
		private CbFsSetVolumeLabelEvent mOnSetVolumeLabel;
		private CbFsGetVolumeIdEvent mOnGetVolumeId;
		private CbFsOpenVolumeEvent mOnOpenVolume;
		private CbFsCloseVolumeEvent mOnCloseVolume;
		private CbFsCreateFileEvent mOnCreateFile;
		private CbFsOpenFileEvent mOnOpenFile;
		private CbFsCloseFileEvent mOnCloseFile;
		private CbFsGetFileInfoEvent mOnGetFileInfo;
		private CbFsEnumerateDirectoryEvent mOnEnumerateDirectory;
		private CbFsSetAllocationSizeEvent mOnSetAllocationSize;
		private CbFsSetEndOfFileEvent mOnSetEndOfFile;
		private CbFsSetFileAttributesEvent mOnSetFileAttributes;
		private CbFsCanFileBeDeletedEvent mOnCanFileBeDeleted;
		private CbFsDeleteFileEvent mOnDeleteFile;
		private CbFsRenameOrMoveFileEvent mOnRenameOrMoveFile;
		private CbFsReadFileEvent mOnReadFile;
		private CbFsWriteFileEvent mOnWriteFile;
		private CbFsCloseEnumerationEvent mOnCloseEnumeration;
		private CbFsIsDirectoryEmptyEvent mOnIsDirectoryEmpty;
		private CbFsEnumerateNamedStreamsEvent mOnEnumerateNamedStreams;
		private CbFsSetFileSecurityEvent mOnSetFileSecurity;
		private CbFsGetFileSecurityEvent mOnGetFileSecurity;
		private CbFsGetFileNameByFileIdEvent mOnGetFileNameByFileId;
		private CbFsFlushFileEvent mOnFlushFile;
		private CbFsStorageEjectedEvent mOnStorageEjected;

        #region Virtual Functions

        /// <summary>
        /// Each Set* helper here throws ECBFSError when a storage exists, so the handler it stores
        /// cannot change between CreateStorage and DeleteStorage.
        /// </summary>
        private void SetOnCanFileBeDeleted(CbFsCanFileBeDeletedEvent Value)
        {
            CheckInactive();
            mOnCanFileBeDeleted = Value;
        }

        private void SetOnCloseEnumeration(CbFsCloseEnumerationEvent Value)
        {
            CheckInactive();
            mOnCloseEnumeration = Value;
        }

        private void SetOnCloseFile(CbFsCloseFileEvent Value)
        {
            CheckInactive();
            mOnCloseFile = Value;
        }

        private void SetOnCloseVolume(CbFsCloseVolumeEvent Value)
        {
            CheckInactive();
            mOnCloseVolume = Value;
        }

        private void SetOnCreateFile(CbFsCreateFileEvent Value)
        {
            CheckInactive();
            mOnCreateFile = Value;
        }

        private void SetOnDeleteFile(CbFsDeleteFileEvent Value)
        {
            CheckInactive();
            mOnDeleteFile = Value;
        }

        private void SetOnEnumerateDirectory(CbFsEnumerateDirectoryEvent Value)
        {
            CheckInactive();
            mOnEnumerateDirectory = Value;
        }

        private void SetOnRead(CbFsReadFileEvent Value)
        {
            CheckInactive();
            mOnReadFile = Value;
        }

        private void SetOnWrite(CbFsWriteFileEvent Value)
        {
            CheckInactive();
            mOnWriteFile = Value;
        }

        private void SetOnGetFileInfo(CbFsGetFileInfoEvent Value)
        {
            CheckInactive();
            mOnGetFileInfo = Value;
        }

        private void SetOnGetVolumeId(CbFsGetVolumeIdEvent Value)
        {
            CheckInactive();
            mOnGetVolumeId = Value;
        }

        private void SetOnGetVolumeLabel(CbFsGetVolumeLabelEvent Value)
        {
            CheckInactive();
            mOnGetVolumeLabel = Value;
        }

        private void SetOnGetVolumeSize(CbFsGetVolumeSizeEvent Value)
        {
            CheckInactive();
            mOnGetVolumeSize = Value;
        }

        private void SetOnMount(CbFsMountEvent Value)
        {
            CheckInactive();
            mOnMount = Value;
        }

        private void SetOnOpenFile(CbFsOpenFileEvent Value)
        {
            CheckInactive();
            mOnOpenFile = Value;
        }

        private void SetOnOpenVolume(CbFsOpenVolumeEvent Value)
        {
            CheckInactive();
            mOnOpenVolume = Value;
        }

        private void SetOnRenameOrMoveFile(CbFsRenameOrMoveFileEvent Value)
        {
            CheckInactive();
            mOnRenameOrMoveFile = Value;
        }

        private void SetOnSetFileAttributes(CbFsSetFileAttributesEvent Value)
        {
            CheckInactive();
            mOnSetFileAttributes = Value;
        }

        private void SetOnSetAllocationSize(CbFsSetAllocationSizeEvent Value)
        {
            CheckInactive();
            mOnSetAllocationSize = Value;
        }

        private void SetOnSetEndOfFile(CbFsSetEndOfFileEvent Value)
        {
            CheckInactive();
            mOnSetEndOfFile = Value;
        }

        private void SetOnSetVolumeLabel(CbFsSetVolumeLabelEvent Value)
        {
            CheckInactive();
            mOnSetVolumeLabel = Value;
        }

        private void SetOnUnmount(CbFsUnmountEvent Value)
        {
            CheckInactive();
            mOnUnmount = Value;
        }

		private void SetOnGetFileNameByFileId(CbFsGetFileNameByFileIdEvent Value)
		{
			CheckInactive();
			mOnGetFileNameByFileId = Value;
		}

		private void SetOnFlushFile(CbFsFlushFileEvent Value)
		{
			CheckInactive();
			mOnFlushFile = Value;
		}

		/// <summary>
		/// Unlike the other handler setters it runs no CheckInactive, so this handler can be
		/// replaced while a storage exists.
		/// </summary>
		private void SetOnStorageEjected(CbFsStorageEjectedEvent Value)
		{
			mOnStorageEjected = Value;
		}

        /// <summary>
        /// CreateStorage reads this value, so a change must come before it; CheckInactive enforces
        /// that.
        /// </summary>
        private void SetStorageCharacteristics(Int32 Value)
        {
			CheckInactive();
            mStorageCharacteristics = Value;
        }

        private void SetStorageType(CbFsStorageType Value)
        {
			CheckInactive();
            mStorageType = Value;
        }

        /// <summary>
        /// U1 marshals the bool as a single byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool GetStoragePresent()
        {
            // True as soon as CreateStorage has stored an id, even before MountMedia;
            // DeleteStorage clears it.
            return (mStorageID != UInt32.MaxValue);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool GetActive()
        {
            // Also requires the driver to report mounted media, so Active is stricter than
            // CheckActive, which only tests for a storage id.
            return (GetStoragePresent() && (Module1.CbFsMediaMounted(mStorageID) != 0));
        }

        private int GetMountingPointCount()
        {
            Int32 Count;
            CheckActive();
            // A zero result from the driver means failure, and the error code then comes from
            // Module1.iz(); the same pattern recurs in the wrappers below.
            if (Module1.CbFsGetMountingPointCount(mStorageID, out Count) == 0) throw new ECBFSError(Module1.iz());
            return Count;
        }

        /// <summary>
        /// Called by Dispose: deletes a storage that is still there, forcing the unmount.
        /// </summary>
        private void jk()
        {
            // Forced, so Dispose does not fail with error 5 when mounting points remain.
            DeleteStorage(true);
        }

        #endregion


        #endregion

        #endregion

        #region Constructor

		/// <summary>
		/// Both test only whether a storage id is held, not whether media is mounted.
		/// </summary>
		protected void CheckActive() { if (UInt32.MaxValue == mStorageID) throw new ECBFSError("Storage is Not Active"); }
		protected void CheckInactive() { if (mStorageID != UInt32.MaxValue) throw new ECBFSError("Storage is Active"); }



		#region EventFunctions

		/// <summary>
		/// What the driver calls for each request on this storage. Args holds the handler's
		/// arguments after Sender and gets its ref results back. Answers 0, the ErrorCode of an
		/// ECBFSError that the handler threw, or 1359 for any other exception. A request whose
		/// handler is not set succeeds and does nothing.
		/// </summary>
		internal unsafe UInt32 ServeRequest(CBFS_VCB *VCB, Delegate Handler, Object[] Args)
		{
			// Stored before the null check, so even a request with no handler updates the block
			// that GetOriginatorToken and ResetTimeout use.
			mVCB = new IntPtr(VCB);
			if (Handler == null) return 0;
			// This component goes first as Sender, and Args fills the rest in order; for example,
			// three Args give a four-element array with this at index 0.
			Object[] HandlerArgs = new Object[Args.Length + 1];
			HandlerArgs[0] = this;
			Args.CopyTo(HandlerArgs, 1);
			try
			{
				// DynamicInvoke writes ref and out results into HandlerArgs, not into Args, which
				// is why the finally block copies them back.
				Handler.DynamicInvoke(HandlerArgs);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				// Exceptions thrown inside the handler arrive wrapped in
				// TargetInvocationException; only an ECBFSError keeps its own code.
				ECBFSError Error = e.InnerException as ECBFSError;
				return (Error != null)? (UInt32)(Error.ErrorCode): 1359;
			}
			finally
			{
				// Runs on success and on error, so the driver also gets results the handler set
				// before throwing; index 0, the Sender, is skipped.
				Array.Copy(HandlerArgs, 1, Args, 0, Args.Length);
			}
			return 0;
		}

		#endregion

		/// <summary>
		/// The other fields start with the values that their declarations give.
		/// </summary>
		public CallbackFileSystem()
        {
			// With the sentinel id a new component is inactive, so every configuration setter is
			// open.
			mStorageID = UInt32.MaxValue;
			mStorageType = CbFsStorageType.stDisk;
		}

        #endregion

        #region Public Methods

		public static void SetRegistrationKey(String key) { mLicenseKey = key; }

		/// <summary>
		/// Asks the driver for a storage of StorageType and StorageCharacteristics, and registers
		/// the event that tells of its destruction.
		/// </summary>
		public unsafe void CreateStorage()
		{
			UInt32 StorageID;
			CheckInactive();
			// If the driver call fails, the exception leaves mStorageID at the sentinel and the
			// component stays inactive.
			if (Module1.CbFsCreateStorage((UInt32)(mStorageType), (UInt32)(mStorageCharacteristics), out StorageID) == 0) throw new ECBFSError(Module1.iz());
			mStorageID = StorageID;
			// DeleteStorage later waits on this event with a zero timeout to learn whether the
			// storage was already destroyed.
			mStorageDestroyedEvent = Module1.CreateEvent(1, 0);
			Module1.CbFsSetStorageDestroyedNotification(mStorageID, mStorageDestroyedEvent);
		}

		/// <summary>
		/// Registers this component as the storage's callbacks, then applies the cache and
		/// process restriction settings stored while no media was mounted.
		/// </summary>
		public void MountMedia(int Timeout)
		{
			CheckActive();
			// Timeout is cast to uint, so a negative value becomes a large one; for example, -1
			// becomes 4294967295.
			if (Module1.CbFsRegisterCallback(mStorageID, this, (UInt32)(Timeout)) == 0) throw new ECBFSError(Module1.iz());
			// While not Active, these calls only stored their flags. Replaying them here sends the
			// values to the driver if Active now reports mounted media; the
			// ProcessRestrictionsEnabled setter throws if its driver call fails.
			DisableMetaDataCache(mDisableMetaDataCache);
			DisableFileCache(mDisableFileCache);
			ProcessRestrictionsEnabled = mProcessRestrictions;
		}

		public unsafe void SetIcon(String IconId)
		{
			CheckActive();
			// Appending a null character makes the pinned buffer a null-terminated wide string for
			// the native call; every method below that passes a string in uses the same idiom.
			fixed (char *IconId_cs = IconId + "\0")
			{
				if (Module1.CbFsSetIcon(mStorageID, IconId_cs) == 0) throw new ECBFSError(Module1.iz());
			}
		}
		public void ResetIcon()
		{
			CheckActive();
			if (Module1.CbFsResetIcon(mStorageID) == 0) throw new ECBFSError(Module1.iz());
		}

		public unsafe void DeleteStorage(bool ForceUnmount)
		{
			// Has no effect when no storage exists, so a second call, or Dispose after an explicit
			// delete, does nothing here.
			if (mStorageID != UInt32.MaxValue)
 	        {
 		        int MountingPoints = 0;

				// Mounting points and callbacks are removed only while media is mounted; with a
				// storage but no media, this block is skipped.
				if (Active)
				{
					MountingPoints = GetMountingPointCount();
					// Without ForceUnmount, any remaining mounting point aborts with error 5
					// before anything is removed.
					if (!ForceUnmount && MountingPoints != 0) throw new ECBFSError(5u);

					// Deletes from the highest index down, so each index passed stays below the
					// number of points left; a count of 3 deletes indices 2, 1, then 0.
					MountingPoints--;
					while (MountingPoints >= 0)
					{
						DeleteMountingPoint(MountingPoints);
						MountingPoints--;
					}

					// Deregisters with the same force flag, after all mounting points are gone.
					Module1.CbFsDeregisterCallback(mStorageID, (ForceUnmount)? 1: 0);
				}

				// A zero-timeout wait that returns 0 means the destroyed event has already fired,
				// so only the handle is closed. Otherwise the notification is removed first and
				// the storage is destroyed explicitly.
				if (mStorageDestroyedEvent != null && ((Module1.WaitForSingleObject(mStorageDestroyedEvent, 0) == 0 )))
				{
					Module1.CloseHandle(mStorageDestroyedEvent);
					mStorageDestroyedEvent = null;
				}
				else
				{
					Module1.CbFsUnsetStorageDestroyedNotification(mStorageID);
					// If destruction fails, the exception leaves mStorageID set, so the component
					// still counts as holding a storage.
					if (Module1.CbFsDestroyStorage(mStorageID) == 0) throw new ECBFSError(Module1.iz());
					if (mStorageDestroyedEvent != null)
					{
						Module1.CloseHandle(mStorageDestroyedEvent);
						mStorageDestroyedEvent = null;
					}
				}
				// Reset only after every step above has succeeded.
				mStorageID = UInt32.MaxValue;
			}
		}

		public void DeleteStorage() { DeleteStorage(false); }

		/// <summary>
		/// Keeps mStorageID, so StoragePresent stays true and MountMedia can register the callbacks
		/// again.
		/// </summary>
		public void UnmountMedia(bool ForceUnmount)
		{
			if (Module1.CbFsDeregisterCallback(mStorageID, (ForceUnmount)? 1 : 0) == 0) throw new ECBFSError(Module1.iz());
		}

		/// <summary>
		/// Same as UnmountMedia(false).
		/// </summary>
		public void UnmountMedia()
		{
			if (Module1.CbFsDeregisterCallback(mStorageID, 0) == 0) throw new ECBFSError(Module1.iz());
		}

		public unsafe void AddMountingPoint(String MountingPoint)
		{
			CheckActive();
			fixed (char *MountingPoint_cs = MountingPoint + "\0")
			{
				if (Module1.CbFsCreateSimpleSymLink(mStorageID, MountingPoint_cs) == 0) throw new ECBFSError(Module1.iz());
			}
		}

		/// <summary>
		/// Looks up the point's name, flags and logon id by index, then deletes through the
		/// three-argument overload, so both overloads end in the same driver call.
		/// </summary>
		public void DeleteMountingPoint(int Index)
		{
			UInt32 MountingPointType;
			String MountingPoint;
			LUID AuthenticationId;

			GetMountingPoint(Index, out MountingPoint, out MountingPointType, out AuthenticationId);
			DeleteMountingPoint(MountingPoint, MountingPointType, AuthenticationId);
		}

		/// <summary>
		/// Flags are the CBFS_SYMLINK_* values; AddMountingPoint's points are CBFS_SYMLINK_SIMPLE.
		/// </summary>
		public void GetMountingPoint(int Index, out String MountingPoint, out UInt32 Flags, out LUID AuthenticationId)
		{
			CheckActive();
			if (Module1.CbFsGetMountingPoint(mStorageID, Index, out MountingPoint, out Flags, out AuthenticationId) == 0) throw new ECBFSError(Module1.iz());
		}

		public unsafe void DeleteMountingPoint(String MountingPoint, UInt32 Flags, LUID AuthenticationId)
		{
			CheckActive();
			fixed (char *MountingPoint_cs = MountingPoint + "\0")
			{
				if (Module1.CbFsDeleteMountingPoint(mStorageID, MountingPoint_cs, Flags, AuthenticationId) == 0) throw new ECBFSError(Module1.iz());
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool ShutdownSystem(int dwTimeout, bool bForceAppsClosed, bool bRebootAfterShutdown)
		{
			// Static, so it needs no storage; the bools are sent as 1 or 0 and dwTimeout is cast
			// to uint.
			return (Module1.CbFsShutdownSystem((UInt32)(dwTimeout) ,((bForceAppsClosed)? 1: 0) ,((bRebootAfterShutdown)? 1: 0)) != 0);
		}

		public unsafe IntPtr GetOriginatorToken()
		{
			// Uses the block saved by the latest ServeRequest; before any request, mVCB is
			// IntPtr.Zero and a null pointer is passed.
			return new IntPtr(Module1.CbFsGetOriginatorToken((CBFS_VCB*)mVCB.ToPointer()));
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool ReleaseUnusedFiles()
		{
			CheckActive();
			// Only an exact 1 counts as success here, whereas the other wrappers treat any
			// non-zero result as success.
			return (Module1.CbFsReleaseUnusedFiles(mStorageID) == 1);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool ResetTimeout(int Timeout)
		{
			CheckActive();
			// Acts on the request whose block ServeRequest stored last, not on mStorageID,
			// although CheckActive still requires a storage.
			return (Module1.CbFsResetTimeout((CBFS_VCB*)mVCB.ToPointer(), (UInt32)(Timeout)) != 0);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool NotifyDirectoryChange(String FileName, CbFsNotifyFileAction Action, bool Wait)
		{
			CheckActive();
			fixed (char *FileName_cs = FileName + "\0")
			{
				// Reports failure as false instead of throwing; Wait is sent as 1 or 0.
				return (Module1.CbFsNotifyChangeFileOutside(mStorageID, FileName_cs, (uint)(Action), (Wait)? 1: 0) != 0);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool SetFileSystemName(String FileSystemName)
		{
			CheckActive();
			fixed (char *FileSystemName_cs = FileSystemName + "\0")
			{
				return (Module1.CbFsSetFileSystemName(mStorageID, FileSystemName_cs) != 0);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool DisableMetaDataCache(bool Disable)
		{
			mDisableMetaDataCache = Disable;
			// Always stores the flag. While not Active it returns true without contacting the
			// driver, and MountMedia sends the stored value later; for example,
			// DisableMetaDataCache(true) before mounting returns true at once.
			return (!Active || (Module1.CbFsDisableMetaDataCache(mStorageID, Disable? 1: 0) != 0));
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool DisableFileCache(bool Disable)
		{
			mDisableFileCache = Disable;
			// Same scheme as DisableMetaDataCache, applied to the file cache.
			return (!Active || (Module1.CbFsDisableICache(mStorageID, Disable? 1: 0) != 0));
		}

        public static UInt32 GetLastWin32Error()
        {
			// Returns the same code that ECBFSError receives after a failed Module1 call.
			return Module1.iz();
        }

		public unsafe void AddGrantedProcess(String ProcessName, int ProcessId, bool IncludeChildren, CbFsDesiredAccess DesiredAccess)
		{
			// Chooses a call by which argument is given. An empty name with a non-zero id uses the
			// by-id call, and a non-empty name with id 0 uses the by-name call. A non-empty name
			// with a non-zero id is rejected with error 87, and an empty name with id 0 falls
			// through to the by-name call.
			if (String.Compare(ProcessName, String.Empty) == 0)
			{
				if (ProcessId != 0)
				{
					if (Module1.CbFsAddAccessGrantedProcessById(mStorageID, ((UInt32)(ProcessId)), ((IncludeChildren? 1: 0)), (uint)(DesiredAccess)) != 0) return;
					throw new ECBFSError(Module1.iz());
				}
			}
			else if (ProcessId != 0) throw new ECBFSError(87u);

			fixed (char *ProcessName_cs = ProcessName + "\0")
			{
				if (Module1.CbFsAddAccessGrantedProcessByName(mStorageID, ProcessName_cs, (IncludeChildren? 1: 0), (uint)(DesiredAccess)) == 0) throw new ECBFSError(Module1.iz());
			}
		}

		/// <summary>
		/// Same argument rules as AddGrantedProcess, using the denied-process driver calls.
		/// </summary>
		public unsafe void AddDeniedProcess(String ProcessName, int ProcessId, bool IncludeChildren, CbFsDesiredAccess DesiredAccess)
		{
			if (String.Compare(ProcessName, String.Empty) == 0)
			{
				if (ProcessId != 0)
				{
					if (Module1.CbFsAddAccessDeniedProcessById(mStorageID, ((UInt32)(ProcessId)), ((IncludeChildren? 1: 0)), (UInt32)(DesiredAccess)) != 0) return;
					throw new ECBFSError(Module1.iz());
				}
			}
			else if (ProcessId != 0) throw new ECBFSError(87u);

			fixed (char *ProcessName_cs = ProcessName + "\0")
			{
				if (Module1.CbFsAddAccessDeniedProcessByName(mStorageID, ProcessName_cs, (IncludeChildren? 1: 0), (UInt32)(DesiredAccess)) == 0) throw new ECBFSError(Module1.iz());
			}
		}

		/// <summary>
		/// Same name-or-id rules as AddGrantedProcess, without the children and access arguments.
		/// </summary>
		public unsafe void DeleteGrantedProcess(String ProcessName, int ProcessId)
		{
			if (String.Compare(ProcessName, String.Empty) == 0)
			{
				if (ProcessId != 0)
				{
					if (Module1.CbFsRemoveAccessGrantedProcessById(mStorageID, (UInt32)(ProcessId)) != 0) return;
					throw new ECBFSError(Module1.iz());
				}
			}
			else if (ProcessId != 0) throw new ECBFSError(87u);

			fixed (char *ProcessName_cs = ProcessName + "\0")
			{
				if (Module1.CbFsRemoveAccessGrantedProcessByName(mStorageID, ProcessName_cs) == 0) throw new ECBFSError(Module1.iz());
			}
		}

		/// <summary>
		/// Same name-or-id rules as DeleteGrantedProcess, for the denied list.
		/// </summary>
		public unsafe void DeleteDeniedProcess(String ProcessName, int ProcessId)
		{
			if (String.Compare(ProcessName, String.Empty) == 0)
			{
				if (ProcessId != 0)
				{
					if (Module1.CbFsRemoveAccessDeniedProcessById(mStorageID, (UInt32)(ProcessId)) != 0) return;
					throw new ECBFSError(Module1.iz());
				}
			}
			else if (ProcessId != 0) throw new ECBFSError(87u);

			fixed (char *ProcessName_cs = ProcessName + "\0")
			{
				if (Module1.CbFsRemoveAccessDeniedProcessByName(mStorageID, ProcessName_cs) == 0) throw new ECBFSError(Module1.iz());
			}
		}
        #endregion

        #region Public Properties

		[Browsable(false)]
		public bool Active { [return: MarshalAs(UnmanagedType.U1)] get { return GetActive(); } }

		[Browsable(false)]
		public int MountingPointCount { get { return GetMountingPointCount(); } }

		public CbFsStorageType StorageType { get { return mStorageType; } set { SetStorageType(value); } }

		[Browsable(false)]
		public bool StoragePresent { [return: MarshalAs(UnmanagedType.U1)] get { return GetStoragePresent(); } }

		public int StorageCharacteristics { get { return mStorageCharacteristics; } set { SetStorageCharacteristics(value); } }
		/// <summary>
		/// The setter runs CheckInactive; the getter works at any time.
		/// </summary>
		public bool SerializeCallbacks { [param: MarshalAs(UnmanagedType.U1)] set { CheckInactive(); mSerializeCallbacks = value; } [return: MarshalAs(UnmanagedType.U1)] get { return mSerializeCallbacks; } }
		/// <summary>
		/// Write-only; replaces the block address that ServeRequest otherwise sets on each request.
		/// </summary>
		public IntPtr VCB { set { mVCB = value; } }
		public uint ThreadPoolSize { set { CheckInactive(); mThreadPoolSize = value; } get { return mThreadPoolSize; } }
		/// <summary>
		/// Write-only. The value is stored first, so it survives a failed driver call and
		/// MountMedia replays it; it reaches the driver only while Active.
		/// </summary>
		public bool ProcessRestrictionsEnabled
		{
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				mProcessRestrictions = value;
				if (Active) if (Module1.CbFsEnableProcessRestriction(mStorageID, (value)? 1: 0) == 0) throw new ECBFSError(Module1.iz());
			}
		}

		public bool CallAllOpenCloseCallbacks { [return: MarshalAs(UnmanagedType.U1)] get { return mCallAllOpenCloseCallbacks; } [param: MarshalAs(UnmanagedType.U1)] set { CheckInactive(); mCallAllOpenCloseCallbacks = value; } }
		public UInt32 MaxFileNameLength { get { return mMaxFileNameLength; } set { CheckInactive(); mMaxFileNameLength = value; } }
		public UInt32 MaxFilePathLength { get { return mMaxFilePathLength; } set { CheckInactive(); mMaxFilePathLength = value; } }
		/// <summary>
		/// The unsigned subtraction makes values below 512 wrap to huge numbers, so only 512 to
		/// 4096 in steps of 512 pass. For example, 256 wraps to 4294967040 and is rejected, 4096
		/// gives 3584 and is accepted, and 4608 is rejected.
		/// </summary>
		public UInt32 SectorSize { get { return mSectorSize; } set { CheckInactive(); if (((value - 512) <= 3584) && ((value % 512) == 0)) mSectorSize = value; else throw new System.ArgumentException(); } }
		public bool ShortFileNameSupport { [return: MarshalAs(UnmanagedType.U1)] get { return mShortFileNameSupport; } [param: MarshalAs(UnmanagedType.U1)] set { CheckInactive(); mShortFileNameSupport = value; } }
		public bool UseFileCreationFlags { [return: MarshalAs(UnmanagedType.U1)] get { return mUseFileCreationFlags; } [param: MarshalAs(UnmanagedType.U1)] set { CheckInactive(); mUseFileCreationFlags = value; } }

		[Browsable(false)]
		public Object Tag { get { return mTag; } set { mTag = value; } }
		/// <summary>
		/// These four handler properties set their fields directly, without CheckInactive, so they
		/// can change while a storage exists.
		/// </summary>
		public CbFsIsDirectoryEmptyEvent OnIsDirectoryEmpty { get { return mOnIsDirectoryEmpty; } set { mOnIsDirectoryEmpty = value; } }
		public CbFsEnumerateNamedStreamsEvent OnEnumerateNamedStreams { get { return mOnEnumerateNamedStreams; } set { mOnEnumerateNamedStreams = value; } }
		public CbFsSetFileSecurityEvent OnSetFileSecurity { get { return mOnSetFileSecurity; } set { mOnSetFileSecurity = value; } }
		public CbFsGetFileSecurityEvent OnGetFileSecurity { get { return mOnGetFileSecurity; } set { mOnGetFileSecurity = value; } }
		/// <summary>
		/// The remaining handler setters go through Set* helpers that refuse changes while a
		/// storage exists; OnStorageEjected is the exception.
		/// </summary>
		public CbFsMountEvent OnMount { get { return mOnMount; } set { SetOnMount(value); } }
		public CbFsUnmountEvent OnUnmount { get { return mOnUnmount; } set { SetOnUnmount(value); } }
		public CbFsGetVolumeSizeEvent OnGetVolumeSize { get { return mOnGetVolumeSize; } set { SetOnGetVolumeSize(value); } }
		public CbFsGetVolumeLabelEvent OnGetVolumeLabel { get { return mOnGetVolumeLabel; } set { SetOnGetVolumeLabel(value); } }
		public CbFsSetVolumeLabelEvent OnSetVolumeLabel { get { return mOnSetVolumeLabel; } set { SetOnSetVolumeLabel(value); } }
		public CbFsGetVolumeIdEvent OnGetVolumeId { get { return mOnGetVolumeId; } set { SetOnGetVolumeId(value); } }
		public CbFsOpenVolumeEvent OnOpenVolume { get { return mOnOpenVolume; } set { SetOnOpenVolume(value); } }
		public CbFsCloseVolumeEvent OnCloseVolume { get { return mOnCloseVolume; } set { SetOnCloseVolume(value); } }
		public CbFsCreateFileEvent OnCreateFile { get { return mOnCreateFile; } set { SetOnCreateFile(value); } }
		public CbFsOpenFileEvent OnOpenFile { get { return mOnOpenFile; } set { SetOnOpenFile(value); } }
		public CbFsCloseFileEvent OnCloseFile { get { return mOnCloseFile; } set { SetOnCloseFile(value); } }
		public CbFsGetFileInfoEvent OnGetFileInfo { get { return mOnGetFileInfo; } set { SetOnGetFileInfo(value); } }
		public CbFsEnumerateDirectoryEvent OnEnumerateDirectory { get { return mOnEnumerateDirectory; } set { SetOnEnumerateDirectory(value); } }
		public CbFsCloseEnumerationEvent OnCloseEnumeration { get { return mOnCloseEnumeration; } set { SetOnCloseEnumeration(value); } }
		public CbFsSetAllocationSizeEvent OnSetAllocationSize { get { return mOnSetAllocationSize; } set { SetOnSetAllocationSize(value); } }
		public CbFsSetEndOfFileEvent OnSetEndOfFile { get { return mOnSetEndOfFile; } set { SetOnSetEndOfFile(value); } }
		public CbFsSetFileAttributesEvent OnSetFileAttributes { get { return mOnSetFileAttributes; } set { SetOnSetFileAttributes(value); } }
		public CbFsCanFileBeDeletedEvent OnCanFileBeDeleted { get { return mOnCanFileBeDeleted; } set { SetOnCanFileBeDeleted(value); } }
		public CbFsDeleteFileEvent OnDeleteFile { get { return mOnDeleteFile; } set { SetOnDeleteFile(value); } }
		public CbFsRenameOrMoveFileEvent OnRenameOrMoveFile { get { return mOnRenameOrMoveFile; } set { SetOnRenameOrMoveFile(value); } }
		public CbFsReadFileEvent OnReadFile { get { return mOnReadFile; } set { SetOnRead(value); } }
		public CbFsWriteFileEvent OnWriteFile { get { return mOnWriteFile; } set { SetOnWrite(value); } }
		public CbFsGetFileNameByFileIdEvent OnGetFileNameByFileId { get { return mOnGetFileNameByFileId; } set { SetOnGetFileNameByFileId(value); } }
		public CbFsFlushFileEvent OnFlushFile { get { return mOnFlushFile; } set { SetOnFlushFile(value); } }
		public CbFsStorageEjectedEvent OnStorageEjected { get { return mOnStorageEjected; } set { SetOnStorageEjected(value); } }

        #endregion

        #region Destructor

        /// <summary>
        /// With disposing true, the storage is force-deleted and base.Dispose still runs in finally
        /// if that throws; with false, the storage is left as it is.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    jk();
                }
                finally
                {
					base.Dispose(disposing);
                }
            }
            else
            {
				base.Dispose(false);
			}
        }

        #endregion
	}
}
