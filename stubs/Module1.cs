// Stand-in for the driver's native API. The kernel-mode file system driver and the functions it
// exports exist only on Windows; here each function keeps the driver's bookkeeping for the storages
// of this process, and requests reach the registered component's handlers through Request. Nothing
// reaches a disk, a drive letter or the system.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace CallbackFS
{
	/// <summary>
	/// Every function answers 0 for failure, keeping its code for iz(), and non-zero for success.
	/// </summary>
	internal static unsafe class Module1
	{
		/// <summary>
		/// What the driver keeps for one storage. Callbacks is the registered component, null while
		/// no media is mounted.
		/// </summary>
		internal sealed class Storage
		{
			public UInt32 Id, StorageType, Characteristics;
			public CallbackFileSystem Callbacks;
			public CBFS_VCB *VCB;
			public List<(String Name, UInt32 Flags, LUID AuthenticationId)> MountingPoints = new List<(String, UInt32, LUID)>();
			public String Icon, FileSystemName;
			public Dictionary<Object, (Int32 IncludeChildren, UInt32 DesiredAccess)> Granted = new Dictionary<Object, (Int32, UInt32)>(), Denied = new Dictionary<Object, (Int32, UInt32)>();
			public Boolean ProcessRestriction, MetaDataCacheDisabled, FileCacheDisabled;
			public List<(String FileName, UInt32 Action)> Notifications = new List<(String, UInt32)>();
			public IntPtr DestroyedEvent;
		}

		internal static Dictionary<UInt32, Storage> mStorages = new Dictionary<UInt32, Storage>();
		private static Dictionary<IntPtr, EventWaitHandle> mHandles = new Dictionary<IntPtr, EventWaitHandle>();
		private static UInt32 mNextId;
		private static readonly IntPtr mThisProcess = new IntPtr(System.Diagnostics.Process.GetCurrentProcess().Id);
		[ThreadStatic] private static UInt32 mLastError;
		internal static (UInt32 Timeout, Int32 ForceAppsClosed, Int32 RebootAfterShutdown) mShutdownRequest;

		#region Bookkeeping

		private static Int32 Result(UInt32 ErrorCode)
		{
			if (ErrorCode == 0) return 1;
			mLastError = ErrorCode;
			return 0;
		}

		/// <summary>
		/// The storage with this id, or null with error 6 (invalid handle). Callers hold the lock.
		/// </summary>
		private static Storage Find(UInt32 StorageId)
		{
			Storage s;
			if (mStorages.TryGetValue(StorageId, out s)) return s;
			mLastError = 6;
			return null;
		}

		/// <summary>
		/// Runs Action on the storage under the lock; Action answers 0 or an error code.
		/// </summary>
		private static Int32 Change(UInt32 StorageId, Func<Storage, UInt32> Action)
		{
			lock (mStorages)
			{
				Storage s = Find(StorageId);
				return (s == null)? 0: Result(Action(s));
			}
		}

		internal static Storage FindMountingPoint(String MountingPoint)
		{
			lock (mStorages)
			{
				foreach (Storage s in mStorages.Values)
					if (s.MountingPoints.Exists(p => p.Name == MountingPoint)) return s;
				return null;
			}
		}

		#endregion

		#region Requests

		/// <summary>
		/// Calls the component's handler named by Request (its property, such as OnReadFile) with
		/// Args, a path standing for a CbFsFileInfo. The request's block records this process as
		/// the originator. With SerializeCallbacks on, one storage's handlers never run at once.
		/// </summary>
		private static UInt32 Serve(Storage s, CallbackFileSystem Callbacks, String Request, Object[] Args)
		{
			PropertyInfo Handler = typeof(CallbackFileSystem).GetProperty(Request);
			if (Handler == null || !typeof(Delegate).IsAssignableFrom(Handler.PropertyType)) return 1;
			ParameterInfo[] Parameters = Handler.PropertyType.GetMethod("Invoke").GetParameters();
			for (int i = 0; i < Args.Length; i++)
				if (Parameters[i + 1].ParameterType == typeof(CbFsFileInfo) && Args[i] is String) Args[i] = new CbFsFileInfo((String)Args[i]);
			lock (Callbacks.SerializeCallbacks? (Object)(s): new Object())
			{
				s.VCB->OriginatorToken = mThisProcess;
				return Callbacks.ServeRequest(s.VCB, (Delegate)Handler.GetValue(Callbacks), Args);
			}
		}

		/// <summary>
		/// A request sent through a mounting point: 3 (path not found) when no mounted storage
		/// holds it, else the handler's answer.
		/// </summary>
		internal static UInt32 Request(String MountingPoint, String Request, Object[] Args)
		{
			Storage s = FindMountingPoint(MountingPoint);
			CallbackFileSystem Callbacks = (s == null)? null: s.Callbacks;
			return (Callbacks == null)? 3: Serve(s, Callbacks, Request, Args);
		}

		/// <summary>
		/// The user ejects the medium: the storage is destroyed, its destruction event signalled and
		/// OnStorageEjected fired.
		/// </summary>
		internal static UInt32 Eject(String MountingPoint)
		{
			Storage s;
			CallbackFileSystem Callbacks;
			lock (mStorages)
			{
				s = FindMountingPoint(MountingPoint);
				if (s == null || s.Callbacks == null) return 3;
				Callbacks = s.Callbacks;
				s.Callbacks = null;
				mStorages.Remove(s.Id);
				if (s.DestroyedEvent != IntPtr.Zero) mHandles[s.DestroyedEvent].Set();
			}
			return Serve(s, Callbacks, "OnStorageEjected", new Object[0]);
		}

		#endregion

		#region Storage

		public static UInt32 iz() { return mLastError; }

		public static Int32 CbFsCreateStorage(UInt32 StorageType, UInt32 Characteristics, out UInt32 StorageId)
		{
			lock (mStorages)
			{
				// The block is never freed: a component keeps its address after the storage is gone.
				Storage s = new Storage { Id = ++mNextId, StorageType = StorageType, Characteristics = Characteristics, VCB = (CBFS_VCB*)Marshal.AllocHGlobal(sizeof(CBFS_VCB)) };
				*s.VCB = default(CBFS_VCB);
				mStorages.Add(s.Id, s);
				StorageId = s.Id;
				return 1;
			}
		}

		public static Int32 CbFsDestroyStorage(UInt32 StorageId)
		{
			lock (mStorages) return mStorages.Remove(StorageId)? 1: Result(6);
		}

		public static Int32 CbFsSetStorageDestroyedNotification(UInt32 StorageId, void *Event)
		{
			IntPtr Handle = new IntPtr(Event);
			return Change(StorageId, s => { s.DestroyedEvent = Handle; return 0; });
		}

		public static Int32 CbFsUnsetStorageDestroyedNotification(UInt32 StorageId)
		{
			return Change(StorageId, s => { s.DestroyedEvent = IntPtr.Zero; return 0; });
		}

		public static Int32 CbFsRegisterCallback(UInt32 StorageId, CallbackFileSystem Callbacks, UInt32 Timeout)
		{
			Storage s;
			lock (mStorages)
			{
				if ((s = Find(StorageId)) == null) return 0;
				if (s.Callbacks != null) return Result(1247);
				s.Callbacks = Callbacks;
				s.VCB->Timeout = Timeout;
			}
			Serve(s, Callbacks, "OnMount", new Object[0]);
			return 1;
		}

		public static Int32 CbFsDeregisterCallback(UInt32 StorageId, Int32 Force)
		{
			Storage s;
			CallbackFileSystem Callbacks;
			lock (mStorages)
			{
				if ((s = Find(StorageId)) == null) return 0;
				if ((Callbacks = s.Callbacks) == null) return Result(21);
				s.Callbacks = null;
			}
			Serve(s, Callbacks, "OnUnmount", new Object[0]);
			return 1;
		}

		public static Int32 CbFsMediaMounted(UInt32 StorageId)
		{
			return Change(StorageId, s => (s.Callbacks != null)? 0: 21u);
		}

		public static Int32 CbFsShutdownSystem(UInt32 Timeout, Int32 ForceAppsClosed, Int32 RebootAfterShutdown)
		{
			mShutdownRequest = (Timeout, ForceAppsClosed, RebootAfterShutdown);
			return 1;
		}

		public static void *CbFsGetOriginatorToken(CBFS_VCB *VCB)
		{
			if (VCB != null) return VCB->OriginatorToken.ToPointer();
			Result(87);
			return null;
		}

		public static Int32 CbFsResetTimeout(CBFS_VCB *VCB, UInt32 Timeout)
		{
			if (VCB == null) return Result(87);
			VCB->Timeout = Timeout;
			return 1;
		}

		public static Int32 CbFsReleaseUnusedFiles(UInt32 StorageId)
		{
			return Change(StorageId, s => 0);
		}

		public static Int32 CbFsNotifyChangeFileOutside(UInt32 StorageId, char *FileName, UInt32 Action, Int32 Wait)
		{
			String Name = new String(FileName);
			return Change(StorageId, s => { s.Notifications.Add((Name, Action)); return 0; });
		}

		#endregion

		#region Settings

		public static Int32 CbFsSetIcon(UInt32 StorageId, char *IconId)
		{
			String Icon = new String(IconId);
			return Change(StorageId, s => { s.Icon = Icon; return 0; });
		}

		public static Int32 CbFsResetIcon(UInt32 StorageId)
		{
			return Change(StorageId, s => { s.Icon = null; return 0; });
		}

		public static Int32 CbFsSetFileSystemName(UInt32 StorageId, char *FileSystemName)
		{
			String Name = new String(FileSystemName);
			return Change(StorageId, s => { s.FileSystemName = Name; return 0; });
		}

		public static Int32 CbFsDisableMetaDataCache(UInt32 StorageId, Int32 Disable)
		{
			return Change(StorageId, s => { s.MetaDataCacheDisabled = (Disable != 0); return 0; });
		}

		public static Int32 CbFsDisableICache(UInt32 StorageId, Int32 Disable)
		{
			return Change(StorageId, s => { s.FileCacheDisabled = (Disable != 0); return 0; });
		}

		public static Int32 CbFsEnableProcessRestriction(UInt32 StorageId, Int32 Enable)
		{
			return Change(StorageId, s => { s.ProcessRestriction = (Enable != 0); return 0; });
		}

		#endregion

		#region Mounting points

		/// <summary>
		/// A name already in use by any storage fails with 183 (already exists).
		/// </summary>
		public static Int32 CbFsCreateSimpleSymLink(UInt32 StorageId, char *MountingPoint)
		{
			String Name = new String(MountingPoint);
			lock (mStorages)
			{
				if (FindMountingPoint(Name) != null) return Result(183);
				return Change(StorageId, s => { s.MountingPoints.Add((Name, CallbackFileSystem.CBFS_SYMLINK_SIMPLE, default(LUID))); return 0; });
			}
		}

		public static Int32 CbFsGetMountingPointCount(UInt32 StorageId, out Int32 Count)
		{
			Int32 Found = 0;
			Int32 Success = Change(StorageId, s => { Found = s.MountingPoints.Count; return 0; });
			Count = Found;
			return Success;
		}

		public static Int32 CbFsGetMountingPoint(UInt32 StorageId, Int32 Index, out String MountingPoint, out UInt32 Flags, out LUID AuthenticationId)
		{
			(String Name, UInt32 Flags, LUID AuthenticationId) Point = default((String, UInt32, LUID));
			Int32 Success = Change(StorageId, s => { if (Index < 0 || Index >= s.MountingPoints.Count) return 87; Point = s.MountingPoints[Index]; return 0; });
			MountingPoint = Point.Name;
			Flags = Point.Flags;
			AuthenticationId = Point.AuthenticationId;
			return Success;
		}

		public static Int32 CbFsDeleteMountingPoint(UInt32 StorageId, char *MountingPoint, UInt32 Flags, LUID AuthenticationId)
		{
			String Name = new String(MountingPoint);
			return Change(StorageId, s => s.MountingPoints.Remove((Name, Flags, AuthenticationId))? 0: 1168u);
		}

		#endregion

		#region Processes

		/// <summary>
		/// Process is the key: a UInt32 id or a String name. Removing one that is not there fails
		/// with 1168 (not found).
		/// </summary>
		private static Int32 AddProcess(UInt32 StorageId, Boolean Denied, Object Process, Int32 IncludeChildren, UInt32 DesiredAccess)
		{
			return Change(StorageId, s => { (Denied? s.Denied: s.Granted)[Process] = (IncludeChildren, DesiredAccess); return 0; });
		}

		private static Int32 RemoveProcess(UInt32 StorageId, Boolean Denied, Object Process)
		{
			return Change(StorageId, s => (Denied? s.Denied: s.Granted).Remove(Process)? 0: 1168u);
		}

		public static Int32 CbFsAddAccessGrantedProcessById(UInt32 StorageId, UInt32 ProcessId, Int32 IncludeChildren, UInt32 DesiredAccess) { return AddProcess(StorageId, false, ProcessId, IncludeChildren, DesiredAccess); }
		public static Int32 CbFsAddAccessGrantedProcessByName(UInt32 StorageId, char *ProcessName, Int32 IncludeChildren, UInt32 DesiredAccess) { return AddProcess(StorageId, false, new String(ProcessName), IncludeChildren, DesiredAccess); }
		public static Int32 CbFsAddAccessDeniedProcessById(UInt32 StorageId, UInt32 ProcessId, Int32 IncludeChildren, UInt32 DesiredAccess) { return AddProcess(StorageId, true, ProcessId, IncludeChildren, DesiredAccess); }
		public static Int32 CbFsAddAccessDeniedProcessByName(UInt32 StorageId, char *ProcessName, Int32 IncludeChildren, UInt32 DesiredAccess) { return AddProcess(StorageId, true, new String(ProcessName), IncludeChildren, DesiredAccess); }
		public static Int32 CbFsRemoveAccessGrantedProcessById(UInt32 StorageId, UInt32 ProcessId) { return RemoveProcess(StorageId, false, ProcessId); }
		public static Int32 CbFsRemoveAccessGrantedProcessByName(UInt32 StorageId, char *ProcessName) { return RemoveProcess(StorageId, false, new String(ProcessName)); }
		public static Int32 CbFsRemoveAccessDeniedProcessById(UInt32 StorageId, UInt32 ProcessId) { return RemoveProcess(StorageId, true, ProcessId); }
		public static Int32 CbFsRemoveAccessDeniedProcessByName(UInt32 StorageId, char *ProcessName) { return RemoveProcess(StorageId, true, new String(ProcessName)); }

		#endregion

		#region Handles

		/// <summary>
		/// A handle with an event behind it, for WaitForSingleObject and CloseHandle.
		/// </summary>
		public static void *CreateEvent(Int32 ManualReset, Int32 InitialState)
		{
			lock (mStorages)
			{
				IntPtr Handle = new IntPtr(++mNextId);
				mHandles.Add(Handle, new EventWaitHandle(InitialState != 0, (ManualReset != 0)? EventResetMode.ManualReset: EventResetMode.AutoReset));
				return Handle.ToPointer();
			}
		}

		/// <summary>
		/// 0 when the event is signalled, 258 when the wait timed out, 0xFFFFFFFF for an unknown
		/// handle. 0xFFFFFFFF milliseconds waits for ever.
		/// </summary>
		public static UInt32 WaitForSingleObject(void *Handle, UInt32 Milliseconds)
		{
			EventWaitHandle Event;
			lock (mStorages)
			{
				if (!mHandles.TryGetValue(new IntPtr(Handle), out Event)) { Result(6); return 0xFFFFFFFF; }
			}
			return Event.WaitOne((Int32)(Milliseconds))? 0u: 258u;
		}

		public static Int32 CloseHandle(void *Handle)
		{
			EventWaitHandle Event;
			lock (mStorages)
			{
				if (!mHandles.TryGetValue(new IntPtr(Handle), out Event)) return Result(6);
				mHandles.Remove(new IntPtr(Handle));
			}
			Event.Dispose();
			return 1;
		}

		#endregion
	}
}
