/*
 * Declares a COM-visible contract whose members take an address string plus a position,
 * compartment, register or value number; seventeen return integers and two return strings, and a
 * window can be registered or unregistered either by name or by integer handle.
 */
namespace DIBCOM
{
    using System;
    using System.Windows.Forms;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The GUID is the interface's identity to COM clients, so changing it makes existing clients
    /// see an unknown interface.
    /// </summary>
    [Guid("C15DD196-0EA3-43F2-B03B-D098D806D350")]
    public interface DRAVEZAInterface
    {
        /// <summary>
        /// Late-bound callers invoke members by these dispatch ids, so each id must stay fixed and
        /// unique once clients depend on it.
        /// </summary>
        [DispId(0x1)]
        int RegisterWindowHandleByName(string windowName);
        [DispId(0x2)]
        int RegisterWindowHandleById(int incomingHandle);
        [DispId(0x3)]
        int UnregisterWindowHandleByName(string windowName);
        [DispId(0x4)]
        int UnregisterWindowHandleById(int incomingHandle);
        [DispId(0x5)]
        int OpenFlexDrawer(string address, int position);
        [DispId(0x6)]
        int OpenSensorDrawer(string address, int position);
        [DispId(0x7)]
        int OpenNonSensorDrawer(string address, int position);
        [DispId(0x8)]
        int OpenELC(string address, int position);
        [DispId(0x9)]
        int OpenSIADrawer(string address, int position);
        [DispId(10)]
        int IndexOpenSIADrawer(string address, int position, int compartment);
        [DispId(11)]
        int OpenTowerDoor(string address, int position);
        [DispId(12)]
        int LockTowerDoors(string address);
        [DispId(13)]
        string ReadRegister(string address, int register);
        [DispId(14)]
        int WriteRegister(string address, int register, int value);
        [DispId(15)]
        int IndexSIADrawer(string address, int position, int compartment);
        /// <summary>
        /// Takes two boolean flags beyond IndexOpenSIADrawer's parameters under its own name and
        /// id, so callers of id 10 are unaffected.
        /// </summary>
        [DispId(0x10)]
        int NewIndexOpenSIADrawer(string address, int position, int compartment, bool tamperDetection, bool jamDetection);
        [DispId(0x11)]
        int NewOpenSIADrawer(string address, int position);
        [DispId(0x12)]
        int GetSIAFWVersion(string address);
        /// <summary>
        /// Because the argument is passed by reference, COM marshals the string back to the caller
        /// through it as well as through the return value.
        /// </summary>
        [DispId(0x13)]
        string ReturnLastError(ref string returnString);
    }
}
