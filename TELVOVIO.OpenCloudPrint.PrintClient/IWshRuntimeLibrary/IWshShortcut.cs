using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
	/// <summary>IWshShortcut Interface</summary>
	[TypeIdentifier]
	[Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [ComImport]
	[DefaultMember("FullName")]
	public interface IWshShortcut
	{
		/// <summary>
		/// For a ComImport interface, member order sets the vtable slots and the DispIds must match
		/// the COM type, so every member of the COM type is declared here in its order, used or
		/// not. Reordering, leaving out or renumbering breaks calls into the shortcut object. The
		/// Guid must stay as is for TypeIdentifier type equivalence.
		/// </summary>
		[DispId(0)] string FullName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
		[DispId(1000)] string Arguments { [MethodImpl(MethodImplOptions.InternalCall), DispId(1000)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1000)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		[DispId(1001)] string Description { [MethodImpl(MethodImplOptions.InternalCall), DispId(1001)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1001)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		[DispId(1002)] string Hotkey { [MethodImpl(MethodImplOptions.InternalCall), DispId(1002)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1002)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		[DispId(1003)] string IconLocation { [MethodImpl(MethodImplOptions.InternalCall), DispId(1003)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1003)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		[DispId(1004)] string RelativePath { [MethodImpl(MethodImplOptions.InternalCall), DispId(1004)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		[DispId(1005)] string TargetPath { [MethodImpl(MethodImplOptions.InternalCall), DispId(1005)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1005)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		[DispId(1006)] int WindowStyle { [MethodImpl(MethodImplOptions.InternalCall), DispId(1006)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1006)] [param: In] set; }
		[DispId(1007)] string WorkingDirectory { [MethodImpl(MethodImplOptions.InternalCall), DispId(1007)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1007)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
		[MethodImpl(MethodImplOptions.InternalCall), DispId(2000)] void Load([In, MarshalAs(UnmanagedType.BStr)] string PathLink);
		/// <summary>
		/// The setters above only change the in-memory shortcut. Nothing is written to the .lnk
		/// file until Save is called.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(2001)] void Save();
	}
}
