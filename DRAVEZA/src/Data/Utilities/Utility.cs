/*
 * Turns a raw byte frame into a typed packet object and appends checksum bytes to outgoing frames.
 * TryToConvert first checks the frame with IsValidPacket, which runs a FletcherCheckSum over every
 * byte. It then optionally matches the frame against the caller's dictionary of pending register
 * reads, removing the entry it satisfies. After that it runs an ordered list of private Is...
 * predicates and returns the first packet type that fits, or UnknownPacket if none does. Most
 * predicates test only the frame length and a few fixed byte positions, so many layouts overlap,
 * and the order of the checks decides which type wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEZA.Data.Packets;
using DRAVEZA.Data.Common;

namespace DRAVEZA.Data.Utilities
{
    /// <summary>
    /// Stateless helpers; the only state shared across calls is the pendingRegisterReads dictionary
    /// the caller passes into TryToConvert.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Returns null only when the checksum test fails, including a null list; a frame with a
        /// valid checksum always yields a packet, falling back to UnknownPacket.
        /// pendingRegisterReads maps a controller address (as a long) to the register number
        /// expected back, and this method removes entries from it as matches are found, so the
        /// caller's dictionary is changed in place.
        /// </summary>
        public static Packet TryToConvert(List<byte> data, Dictionary<long, int> pendingRegisterReads)
        {
            // Every later check relies on this gate, so the frame-shape predicates below are only
            // ever asked about frames whose checksum already passed.
            if (!IsValidPacket(data))
            {
                //We don't have complete or accurate data, so return nothing
                return null;
            }
            // A frame is claimed here only when its address is a key in the dictionary and its
            // register equals the stored value. Because this block runs before the alert and
            // sensor-change checks, a matching frame is returned as a plain register value even
            // if, for example, a DrawerModule register 3 would otherwise be classed as a sensor
            // change.
            if (pendingRegisterReads != null && pendingRegisterReads.Count > 0)
            {
                //There are pending register reads out there that are waiting
                //for responses. These register values will not be preceeded by a
                //register read since the read was not triggered by a CabinetSource.
                //This is a special case
                if (IsDrawerModuleRegisterValuePacket(data))
                {
                    // The same frame is parsed again by the predicate and here; each predicate
                    // builds its own RegisterValuePacket just to read Address.Type.
                    DrawerModuleRegisterValuePacket dmrvp = new DrawerModuleRegisterValuePacket(data);
                    // The dictionary key is the address converted with ToLong, so only one pending
                    // read per address can be tracked at a time.
                    if (pendingRegisterReads.ContainsKey(dmrvp.Address.ToLong()))
                    {
                        if (pendingRegisterReads[dmrvp.Address.ToLong()] == dmrvp.Register.Value)
                        {
                            // Removing the entry means a second identical reply for the same
                            // address is no longer claimed here and goes through the normal checks
                            // below.
                            pendingRegisterReads.Remove(dmrvp.Address.ToLong());
                            return dmrvp;
                        }
                    }
                }
                // Each controller type repeats the same lookup, compare and remove steps with its
                // own packet class. If the address is pending but the register differs, control
                // falls through to the next type and finally to the general checks.
                if (IsNonSensorDrawerModuleRegisterValuePacket(data))
                {
                    NonSensorDrawerModuleRegisterValuePacket dmrvp = new NonSensorDrawerModuleRegisterValuePacket(data);
                    if (pendingRegisterReads.ContainsKey(dmrvp.Address.ToLong()))
                    {
                        if (pendingRegisterReads[dmrvp.Address.ToLong()] == dmrvp.Register.Value)
                        {
                            pendingRegisterReads.Remove(dmrvp.Address.ToLong());
                            return dmrvp;
                        }
                    }
                }
                if (IsFlexRegisterValuePacket(data))
                {
                    FlexDrawerRegisterValuePacket frvp = new FlexDrawerRegisterValuePacket(data);
                    if (pendingRegisterReads.ContainsKey(frvp.Address.ToLong()))
                    {
                        if (pendingRegisterReads[frvp.Address.ToLong()] == frvp.Register.Value)
                        {
                            pendingRegisterReads.Remove(frvp.Address.ToLong());
                            return frvp;
                        }
                    }
                }
                
                if (IsSIARegisterValuePacket(data))
                {
                    SIARegisterValuePacket siarvp = new SIARegisterValuePacket(data);
                    if (pendingRegisterReads.ContainsKey(siarvp.Address.ToLong()))
                    {
                        if (pendingRegisterReads[siarvp.Address.ToLong()] == siarvp.Register.Value)
                        {
                            pendingRegisterReads.Remove(siarvp.Address.ToLong());
                            return siarvp;
                        }
                    }
                }
                if (IsELMRegisterValuePacket(data))
                {
                    ELMRegisterValuePacket elmrvp = new ELMRegisterValuePacket(data);
                    if (pendingRegisterReads.ContainsKey(elmrvp.Address.ToLong()))
                    {
                        if (pendingRegisterReads[elmrvp.Address.ToLong()] == elmrvp.Register.Value)
                        {
                            pendingRegisterReads.Remove(elmrvp.Address.ToLong());
                            return elmrvp;
                        }
                    }
                }
                if (IsSupplyTowerRegisterValuePacket(data))
                {
                    SupplyCabinetRegisterValuePacket scrvp = new SupplyCabinetRegisterValuePacket(data);
                    if (pendingRegisterReads.ContainsKey(scrvp.Address.ToLong()))
                    {
                        if (pendingRegisterReads[scrvp.Address.ToLong()] == scrvp.Register.Value)
                        {
                            pendingRegisterReads.Remove(scrvp.Address.ToLong());
                            return scrvp;
                        }
                    }
                }
                
                // Fallback for register-value frames whose controller type matched none of the
                // specific checks above; it still needs both the address and the register to match
                // a pending entry.
                if (IsRegisterValuePacket(data))
                {
                    RegisterValuePacket rvp = new RegisterValuePacket(data);
                    if (pendingRegisterReads.ContainsKey(rvp.Address.ToLong()))
                    {
                        if (pendingRegisterReads[rvp.Address.ToLong()] == rvp.Register.Value)
                        {
                            pendingRegisterReads.Remove(rvp.Address.ToLong());
                            return rvp;
                        }
                    }
                }
            }

            #region - Command Packet Processing-

            #region - UserAssign Hex Packet Final Checks -
            //This packet, which is part of the commmand and control packet set, is related to 
            //the user assignment functionality on the standard drawer modules. It is not needed 
            //for non-sensor drawer modules since their addresses are assigned in the factory.
            if (IsUserAssignHex(data))
            {
                // Built without the frame bytes, so nothing from the received data is carried into
                // this packet.
                return new UserAssignHexPacket();
            }
            #endregion

            #region - NewCommandPacket Final Checks -
            // Checked before the acknowledgement tests near the end, because a new-command frame
            // also has 16 bytes and byte 10 equal to 3, which IsFirmwareAckPacket would accept.
            if (IsNewCommandPacket(data))
            {
                return new NewCommandPacket(data);
            }

            #endregion

            #region - EndCommandPacket -
            // Like new-command frames, these are 16 bytes with byte 10 equal to 3; the two are
            // told apart only by byte 12 (0x20 here, 0x50 to 0x5F there).
            if (IsEndCommandPacket(data))
            {
                return new EndCommandPacket(data);
            }
            #endregion

            #region - Register Read Packet Final Checks -
            //Register Write must come before Register Read because they are similar packet types
            if (IsRegisterWritePacket(data))
            {
                return new RegisterWritePacket(data);
            }
            // Both read and write frames are 21 bytes and differ only in byte 16: 224 means write,
            // 192 or 0 means read.
            if (IsRegisterReadPacket(data))
            {
                return new RegisterReadPacket(data);
            }
            #endregion
            #endregion

            #region - Final Alert Packet Checks -

            #region - End Transaction Packet Type checks -
            //EndTransaction must come before Register Value packets because they are similar packet types
            if (IsEndTransactionPacket(data))
            {
               // An end-transaction frame is 25 bytes, the same length as an open-drawer response.
               // Testing it first means a 25-byte frame whose first ten bytes sum to 1 is never
               // classed as a response.
               return new EndTransactionPacket(data);
            }
            #endregion

            #region - Intrusion Alert Packet Final Checks -
            //IntrusionAlert must come before Register Value packets because they are similar packet types
            if (IsIntrusionAlertPacket(data))
            {
                // This test covers SIA registers 20 to 29, so it does not overlap the 40 to 49
                // range used by the two alert checks that follow.
                return new IntrusionAlertPacket(data);
            }
            #endregion

            #region - New SIA Intrusion Alert Packet Final Checks -
            //IntrusionAlert must come before Register Value packets because they are similar packet types
            if (IsNewSIAIntrusionAlertPacket(data))
            {
                // Intrusion and jam alerts share SIA registers 40 to 49 and are told apart by the
                // register value, 253 or 15. Any other value in that range falls through to
                // SIARegisterValuePacket.
                return new NewIntrusionAlertPacket(data);
            }
            #endregion

            #region - New SIA Jam Alert Packet Final Checks -
            //JamAlert must come before Register Value packets because they are similar packet types
            if (IsNewSIAJamAlertPacket(data))
            {
                return new SIAJamPacket(data);
            }
            #endregion
            
            #region - FlexDrawer Open Packet Final Checks -
            // Flex, DrawerModule and NonSensorDrawerModule open frames are all 34 bytes; only byte
            // 7, the controller type, separates them.
            if (IsFlexDrawerOpenPacket(data))
            {
                return new FlexDrawerOpenPacket(data);
            }
            #endregion

            #region - SIA Index Open Packet Final Checks -
            // The old-style SIA tests need exactly 31 bytes, while the new-style ones accept any
            // length over 30. The three checks run in the order index-open, index, then new
            // index-open, so a 31-byte frame with byte 17 equal to 0xd5 or 0xd3 is taken as
            // old-style.
            if (IsSIAIndexOpenPacket(data))
            {
                return new SIAIndexOpenPacket(data);
            }
            #endregion

            #region - SIA Index Packet Final Checks -
            if (IsSIAIndexPacket(data))
            {
                return new SIAIndexPacket(data);
            }
            #endregion

            #region - New SIA Index Open Packet Final Checks -
            if (IsNewSIAIndexOpenPacket(data))
            {
                return new NewSIAIndexOpenPacket(data);
            }
            #endregion

            #region - New SIA Open Packet Final Checks -
            // This runs before the old SIAOpen test, so a 31-byte SIA frame with byte 12 equal to
            // 0x41 becomes NewSIAOpenPacket even if byte 17 is 0xd7.
            if (IsNewSIAOpenPacket(data))
            {
                return new NewSIAOpenPacket(data);
            }
            #endregion

            #region - SIA Open Packet Final Checks -
            if (IsSIAOpenPacket(data))
            {
                return new SIAOpenPacket(data);
            }
            #endregion

            #region - DrawerModule Open Packet Final Checks -
            if (IsDrawerModuleOpenPacket(data))
            {
                return new DrawerModuleOpenPacket(data);
            }
            #endregion

            #region - NonSensorDrawerModule Open Packet Final Checks -
            if (IsNonSensorDrawerModuleOpenPacket(data))
            {
                return new NonSensorDrawerModuleOpenPacket(data);
            }
            #endregion

            #region - ELM Open Packet Final Checks -
            if (IsELMOpenPacket(data))
            {
                return new ELMOpenPacket(data);
            }
            #endregion

            #region - SupplyCabinet Open Packet Final Checks -
            if (IsSupplyCabinetOpenPacket(data))
            {
                return new SupplyCabinetOpenPacket(data);
            }
            #endregion

            #region - OpenDrawer Response Packet Final Checks -
            // Reached only by 25-byte frames that failed the end-transaction sum test and whose
            // byte 3 holds one of the six listed controller types.
            if (IsOpenDrawerResponsePacket(data))
            {
                return new OpenDrawerResponsePacket(data);
            }
            #endregion

            #region - Flex Drawer Sensor Change Packet Final Checks -
            //FlexDrawerSensorChangePacket must come before Register Value packets because they are similar packet types
            if (IsFlexDrawerSensorChangePacket(data))
            {
                return new FlexDrawerSensorChangePacket(data);
            }
            #endregion

            #region - Standard Drawer Module Sensor Change Packet Final Checks -
            //StandardDrawerModuleSensorChangePacket must come before Register Value packets because they are similar packet types
            if (IsDrawerModuleDrawerSensorChangePacket(data))
            {
                return new DrawerModuleSensorChangePacket(data);
            }
            #endregion

            #region - SIA Sensor Change Packet Final Checks -
            //SIASensorChangePacket must come before Register Value packets because they are similar packet types
            if (IsSIASensorChangePacket(data))
            {
                return new SIASensorChangePacket(data);
            }
            #endregion

            #region - ELM Sensor Change Packet Final Checks -
            //ELMSensorChangePacket must come before Register Value packets because they are similar packet types
            if (IsELMSensorChangePacket(data))
            {
                return new ELMSensorChangePacket(data);
            }
            #endregion

            #region - Supply Cabinet Sensor Change Packet Final Checks -
            //SupplyCabinetSensorChangePacket must come before Register Value packets because they are similar packet types
            if (IsSupplyCabinetSensorChangePacket(data))
            {
                return new SupplyCabinetSensorChangePacket(data);
            }
            #endregion

            #region - DrawerModule Register Value Packet Final Checks -
            // Reached by register-value frames that were not claimed by a pending read, an alert
            // or a sensor-change range. For example, a DrawerModule frame with register 12 lands
            // here.
            if (IsDrawerModuleRegisterValuePacket(data))
            {
                return new DrawerModuleRegisterValuePacket(data);
            }
            #endregion

            #region - NonSensorDrawerModule Register Value Packet Final Checks -
            if (IsNonSensorDrawerModuleRegisterValuePacket(data))
            {
                return new NonSensorDrawerModuleRegisterValuePacket(data);
            }
            #endregion

            #region - FlexDrawer Register Value Packet Final Checks -
            if (IsFlexRegisterValuePacket(data))
            {
                return new FlexDrawerRegisterValuePacket(data);
            }
            #endregion

            #region - SIA Register Value Packet Final Checks -
            if (IsSIARegisterValuePacket(data))
            {
                return new SIARegisterValuePacket(data);
            }
            #endregion

            #region - ELM Register Value Packet Final Checks -
            if (IsELMRegisterValuePacket(data))
            {
                return new ELMRegisterValuePacket(data);
            }
            #endregion

            #region - SupplyCabinet Register Value Packet Final Checks -
            if (IsSupplyTowerRegisterValuePacket(data))
            {
                return new SupplyCabinetRegisterValuePacket(data);
            }
            #endregion

            #region - Generic RegisterValuePacket Final Checks -
            // Catches 26- or 28-byte frames (27 or 29 with a leading 0xFF) whose controller type
            // matched none of the six specific types.
            if (IsRegisterValuePacket(data))
            {
                return new RegisterValuePacket(data);
            }
            #endregion

            #region - FlexDrawerOpenAck Final Checks -
            // The type-specific acknowledgement checks all need 16 bytes, byte 10 equal to 3, and
            // the controller type in byte 3. They must run before IsFirmwareAckPacket, which
            // checks only the first two of those conditions.
            if (IsFlexDrawerOpenAckPacket(data))
            {
                return new FlexDrawerOpenAckPacket(data);
            }
            #endregion

            #region - DrawerModuleOpenAck Final Checks -
            if (IsDrawerModuleOpenAckPacket(data))
            {
                return new DrawerModuleOpenAckPacket(data);
            }
            #endregion

            #region - NonSensorDrawerModuleOpenAck Final Checks -
            if (IsNonSensorDrawerModuleOpenAckPacket(data))
            {
                return new NonSensorDrawerModuleOpenAckPacket(data);
            }
            #endregion

            #region - SIADrawerOpenAck Final Checks -
            if (IsSIADrawerOpenAckPacket(data))
            {
                return new SIADrawerOpenAckPacket(data);
            }
            #endregion            

            #region - ELMOpenAck Final Checks -
            if (IsELMOpenAckPacket(data))
            {
                return new ELMOpenAckPacket(data);
            }
            #endregion

            #region - SupplyTowerOpenAck Final Checks -
            if (IsSupplyTowerOpenAckPacket(data))
            {
                return new SupplyCabinetOpenAckPacket(data);
            }
            #endregion

            #region - FirmwareAckPacket Final Checks -
            // Last of the 16-byte checks; any 16-byte frame with byte 10 equal to 3 that is not
            // claimed above is treated as a firmware acknowledgement.
            if (IsFirmwareAckPacket(data))
            {
                return new FirmwareAckPacket(data);
            }
            #endregion

            #endregion

            // The checksum is valid but the layout matched nothing, so the bytes are kept in an
            // UnknownPacket rather than being dropped.
            return new UnknownPacket(data);
        }

        /// <summary>
        /// Feeds each byte to a fresh FletcherCheckSum and reports its verdict. The frame is
        /// expected to end with the two check bytes that AddCheckSumBytes appends.
        /// </summary>
        public static bool IsValidPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }

            // The index of the next byte comes from fcs.BytesSummed() rather than a loop counter,
            // so the loop advances only as the checksum object counts bytes.
            FletcherCheckSum fcs = new FletcherCheckSum();
            // Caps the loop at 1000 Add calls. The loop then ends even if BytesSummed stops
            // advancing, but frames longer than 1000 bytes are only partly summed before IsValid
            // is asked.
            int loopBreaker = 1000;
            while (fcs.BytesSummed() < data.Count)
            {
                fcs.Add(data[(int)fcs.BytesSummed()]);
                if (--loopBreaker <= 0)
                {
                    break;
                }
            }
            // An empty list adds no bytes, so the result is whatever IsValid reports for a
            // checksum that was given no input.
            return fcs.IsValid();
        }

        /// <summary>
        /// Add the two check sum bytes to the end of the packet formed so far
        /// </summary>
        /// <param name="data"></param>
        public static void AddCheckSumBytes(List<byte> data)
        {
            // A null list is left alone and gets no check bytes; an empty list gets the two check
            // bytes of an empty sum.
            if (data == null)
            {
                return;
            }

            // Sums every byte already in the list. The two check bytes are appended after the
            // loop, so they are not included in their own calculation.
            FletcherCheckSum fcs = new FletcherCheckSum();
            for (int i = 0; i < data.Count; ++i)
            {
                fcs.Add(data[i]);
            }
            // The order CheckValue1 then CheckValue2 is the order IsValidPacket reads them back
            // when it sums the whole frame.
            data.Add(fcs.CheckValue1());
            data.Add(fcs.CheckValue2());
        }

        #region - FlexDrawerSensorChangePacket Type Checks -
        /// <summary>
        /// Register is nullable; the null test comes first so the range comparison is only made on
        /// a present value. Registers 0 to 9 on a Flex address qualify.
        /// </summary>
        private static bool IsFlexDrawerSensorChangePacket(List<byte> data)
        {
            if (IsRegisterValuePacket(data))
            {
                RegisterValuePacket rev = new RegisterValuePacket(data);
                if (rev.Address.Type == Constants.ControllerType.Flex)
                {
                    if (rev.Register != null && rev.Register >= 0 && rev.Register < 10)
                    {
                        //FlexController Drawer Change
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region - SupplyCabinetChangePacket Type Checks -
        /// <summary>
        /// Same shape as the Flex check, with SupplyTower addresses and registers 0 to 9.
        /// </summary>
        private static bool IsSupplyCabinetSensorChangePacket(List<byte> data)
        {
            if (IsRegisterValuePacket(data))
            {
                RegisterValuePacket rev = new RegisterValuePacket(data);
                if (rev.Address.Type == Constants.ControllerType.SupplyTower)
                {
                    if (rev.Register != null && rev.Register >= 0 && rev.Register < 10)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region - DrawerModuleChangePacket Type Checks -
        /// <summary>
        /// DrawerModule addresses use a narrower range, 0 to 7, so registers 8 and 9 fall through
        /// to DrawerModuleRegisterValuePacket.
        /// </summary>
        private static bool IsDrawerModuleDrawerSensorChangePacket(List<byte> data)
        {
            if (IsRegisterValuePacket(data))
            {
                RegisterValuePacket rev = new RegisterValuePacket(data);
                if (rev.Address.Type == Constants.ControllerType.DrawerModule)
                {
                    if (rev.Register != null && rev.Register >= 0 && rev.Register < 8)
                    {
                        //DrawerModule Drawer Change
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region - End Transaction Type Checks -
        private static bool IsEndTransactionPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            // Only the first ten bytes are summed as ints, so the test cannot overflow. For
            // example, 01 followed by nine zero bytes sums to 1 and matches, while a frame
            // starting 00 00 00 01 01 sums to 2 and does not.
            if (data.Count == 25)
            {
                //The first ten bytes add up to READY (0x01)
                int value = 0;
                for (int i = 0; i < 10; ++i)
                {
                    value += data[i];
                }
                if (value == 0x01)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - OpenDrawer Response Packet Type Checks
        private static bool IsOpenDrawerResponsePacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            // A 25-byte frame whose byte 3 holds none of the six types returns false and later
            // becomes an UnknownPacket.
            if (data.Count == 25)
            {
                // Byte 3 holds the controller type code. These are the same types the
                // acknowledgement checks name. What separates a response from an acknowledgement
                // is the length, 25 bytes against 16.
                if (data[3] == (byte)Constants.ControllerType.DrawerModule ||
                    data[3] == (byte)Constants.ControllerType.NonSensorDrawerModule ||
                    data[3] == (byte)Constants.ControllerType.Flex ||
                    data[3] == (byte)Constants.ControllerType.SIA ||
                    data[3] == (byte)Constants.ControllerType.SupplyTower ||
                    data[3] == (byte)Constants.ControllerType.ELM)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - SensorChange Packet Type Checks -
        /// <summary>
        /// SIA addresses use registers 0 to 9 for sensor changes; 20 to 29 and 40 to 49 are taken
        /// by the alert checks.
        /// </summary>
        private static bool IsSIASensorChangePacket(List<byte> data)
        {
            if (IsRegisterValuePacket(data))
            {
                RegisterValuePacket rev = new RegisterValuePacket(data);
                if (rev.Address.Type == Constants.ControllerType.SIA)
                {
                    if (rev.Register != null && rev.Register >= 0 && rev.Register < 10)
                    {
                        //SIA Drawer Change
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts any register value in SIA registers 20 to 29, unlike the newer alerts, which
        /// also require a specific value.
        /// </summary>
        private static bool IsIntrusionAlertPacket(List<byte> data)
        {
            if (IsSIARegisterValuePacket(data))
            {
                SIARegisterValuePacket sia = new SIARegisterValuePacket(data);
                if (sia.Register != null && sia.Register >= 20 && sia.Register < 30)
                {
                    //Could be an IntrusionAlert
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - New Intrusion Alert Check -
        /// <summary>
        /// Register and RegisterValue must both be present. Register 45 with value 253 matches,
        /// while register 45 with value 15 is left for the jam check.
        /// </summary>
        private static bool IsNewSIAIntrusionAlertPacket(List<byte> data)
        {
            if (IsSIARegisterValuePacket(data))
            {
                SIARegisterValuePacket sia = new SIARegisterValuePacket(data);
                if (sia.Register != null && sia.Register >= 40 && sia.Register < 50)
                {
                    //Might be a new intrusion alert
                    if (sia.RegisterValue != null && sia.RegisterValue == 253)
                    {
                        //It is definitely a new intrusion alert
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region - New Jam Alert Check -
        /// <summary>
        /// Shares the register range 40 to 49 with the new intrusion alert, so only the value 15
        /// marks a jam.
        /// </summary>
        private static bool IsNewSIAJamAlertPacket(List<byte> data)
        {
            if (IsSIARegisterValuePacket(data))
            {
                SIARegisterValuePacket sia = new SIARegisterValuePacket(data);
                if (sia.Register != null && sia.Register >= 40 && sia.Register < 50)
                {
                    //Might be a new Jam alert
                    if (sia.RegisterValue != null && sia.RegisterValue == 15)
                    {
                        //It is definitely a new Jam alert
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region - ELM SensorChange Packet Type Checks -
        /// <summary>
        /// ELM addresses use registers 0 to 7 for sensor changes, the same range as DrawerModule.
        /// </summary>
        private static bool IsELMSensorChangePacket(List<byte> data)
        {
            if (IsRegisterValuePacket(data))
            {
                RegisterValuePacket rev = new RegisterValuePacket(data);
                if (rev.Address.Type == Constants.ControllerType.ELM)
                {
                    if (rev.Register != null && rev.Register >= 0 && rev.Register < 8)
                    {
                        //ELM Drawer Change
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region - FlexDrawerOpenAck Type Checks -
        /// <summary>
        /// Bytes 3 and 10 are read only after the count is confirmed to be 16, so the indexing
        /// stays within range.
        /// </summary>
        private static bool IsFlexDrawerOpenAckPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 16)
            {
                if ((data[10] == 3) && (data[3] == (byte)Constants.ControllerType.Flex))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - DrawerModuleOpenAck Type Checks -
        private static bool IsDrawerModuleOpenAckPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 16)
            {
                if ((data[10] == 3) && (data[3] == (byte)Constants.ControllerType.DrawerModule))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - Non Sensor DrawerModuleOpenAck Type Checks -
        private static bool IsNonSensorDrawerModuleOpenAckPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 16)
            {
                if ((data[10] == 3) && (data[3] == (byte)Constants.ControllerType.NonSensorDrawerModule))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - SupplyTowerOpenAck Type Checks -
        private static bool IsSupplyTowerOpenAckPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 16)
            {
                if ((data[10] == 3) && (data[3] == (byte)Constants.ControllerType.SupplyTower))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - SIADrawerOpenAck Type Checks -
        private static bool IsSIADrawerOpenAckPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 16)
            {
                if ((data[10] == 3) && (data[3] == (byte)Constants.ControllerType.SIA))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - NewCommand Type Checks -
        /// <summary>
        /// Byte 12 from 0x50 to 0x5F selects this type; 0x20 in the same position is an end
        /// command.
        /// </summary>
        private static bool IsNewCommandPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 16)
            {
                // Bytes 0 to 3 must read 1, 0, 0, 0; combined with byte 10 equal to 3, this sets
                // command frames apart among the 16-byte layouts.
                if ((data[0] == 1 && data[1] == 0 && data[2] == 0 & data[3] == 0) &&
                    data[10] == 3 && data[12] >= 0x50 && data[12] <= 0x5F)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - EndCommand Type Checks -
        /// <summary>
        /// Same header test as IsNewCommandPacket, but with an exact byte-12 value of 0x20.
        /// </summary>
        private static bool IsEndCommandPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 16)
            {
                if ((data[0] == 1 && data[1] == 0 && data[2] == 0 & data[3] == 0) &&
                    data[10] == 3 && data[12] == 0x20)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - FirmwareAck Type Checks -
        /// <summary>
        /// No controller type or command byte is checked, which is why this is the last 16-byte
        /// test in TryToConvert.
        /// </summary>
        private static bool IsFirmwareAckPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 16)
            {
                if ((data[10] == 3))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - ELMOpenAck Type Checks -
        private static bool IsELMOpenAckPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 16)
            {
                if ((data[10] == 3) && (data[3] == (byte)Constants.ControllerType.ELM))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - ELMOpen Type Checks -
        /// <summary>
        /// ELM open frames are identified by their unique 46-byte length plus the type code in byte
        /// 7.
        /// </summary>
        private static bool IsELMOpenPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 46)
            {
                if (data[7] == (byte)Constants.ControllerType.ELM)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - Supply Cabinet Open Type Checks -
        /// <summary>
        /// Supply cabinet open frames are 49 bytes; byte 7 holds the SupplyTower type code.
        /// </summary>
        private static bool IsSupplyCabinetOpenPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 49)
            {
                if (data[7] == (byte)Constants.ControllerType.SupplyTower)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - FlexDrawerOpen Type Checks -
        /// <summary>
        /// Shares the 34-byte length with the two drawer-module open checks below; byte 7 decides.
        /// </summary>
        private static bool IsFlexDrawerOpenPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 34)
            {
                if (data[7] == (byte)Constants.ControllerType.Flex)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - DrawerModuleOpen Type Checks -
        private static bool IsDrawerModuleOpenPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 34)
            {
                if (data[7] == (byte)Constants.ControllerType.DrawerModule)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - Non Sensor DrawerModuleOpen Type Checks -
        private static bool IsNonSensorDrawerModuleOpenPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 34)
            {
                if (data[7] == (byte)Constants.ControllerType.NonSensorDrawerModule)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - SIAIndexOpen Type Checks -
        private static bool IsSIAIndexOpenPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            // Old-style SIA frames are exactly 31 bytes with the SIA type code in byte 7. Byte 17
            // separates index-open (0xd5), index (0xd3) and open (0xd7).
            if (data.Count == 31)
            {
                if ((data[7] == (byte)Constants.ControllerType.SIA) && (data[17] == 0xd5))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - Is New SIAIndexOpen Type Packet -
        /// <summary>
        /// Verifies whether the packet is a new SIA Index Open packet type
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static bool IsNewSIAIndexOpenPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            // Count over 30 guarantees that index 29 exists. Because a 31-byte frame also passes,
            // TryToConvert runs the exact-length old-style index checks before this one.
            if (data.Count > 30)
            {
                if ((data[7] == (byte)Constants.ControllerType.SIA) && (data[29] == 0x46))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - Is New SIAOpen Type Packet -
        /// <summary>
        /// Verifies whether the packet is a new SIA Open packet type
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static bool IsNewSIAOpenPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            // Same length rule as the new index-open check, but the marker is byte 12 equal to
            // 0x41. Byte 29 is not examined, so a new index-open frame must be tested first.
            if (data.Count > 30)
            {
                if ((data[7] == (byte)Constants.ControllerType.SIA) && (data[12] == 0x41))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - SIAIndex Type Checks -
        /// <summary>
        /// Exactly 31 bytes, SIA type in byte 7, and byte 17 equal to 0xd3.
        /// </summary>
        private static bool IsSIAIndexPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 31)
            {
                if ((data[7] == (byte)Constants.ControllerType.SIA) && (data[17] == 0xd3))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - SIAOpen Type Checks -
        /// <summary>
        /// Exactly 31 bytes with byte 17 equal to 0xd7; a frame reaches this only if the new-style
        /// open test did not claim it.
        /// </summary>
        private static bool IsSIAOpenPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 31)
            {
                if (data[7] == (byte)Constants.ControllerType.SIA && (data[17] == 0xd7))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - RegisterRead Type Checks -
        private static bool IsRegisterReadPacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            // A 21-byte frame with byte 16 equal to 224 fails this test, so it is never taken as a
            // read.
            if (data.Count == 21)
            {
                if ((data[16] == 192) || (data[16] == 0))
                {
                    //This was most likely a RegisterRead packet
                    return true;
                }
            }
            return false;
        }

        private static bool IsRegisterWritePacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            // Byte 16 equal to 224 is the only value accepted here.
            if (data.Count == 21)
            {
                if ((data[16] == 224))
                {
                    //This was most likely a RegisterWrite packet
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - Generic Register Value Packet Checks -
        /// <summary>
        /// Checks length only; the other register-value predicates build on this and then read the
        /// controller type from the parsed address.
        /// </summary>
        private static bool IsRegisterValuePacket(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            // A leading 0xFF adds one byte to both valid lengths. With 0xFF first, a 29- or
            // 27-byte frame passes and a 28- or 26-byte one fails; otherwise only 28 or 26 pass.
            int expectF7 = 0;
            if ((data.Count > 0) && (data[0] == 0xff))
            {
                expectF7 = 1; //if the first byte is FF, then expect the packet to be FF F7...
            }
            if ((data.Count == 28 + expectF7 ) ||
                (data.Count == 26 + expectF7 ))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The six per-type predicates here differ only in the ControllerType they compare against;
        /// each parses the frame into a RegisterValuePacket to read Address.Type.
        /// </summary>
        private static bool IsDrawerModuleRegisterValuePacket(List<byte> data)
        {
            if (IsRegisterValuePacket(data))
            {
                RegisterValuePacket rev = new RegisterValuePacket(data);
                if (rev.Address.Type == Constants.ControllerType.DrawerModule)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsNonSensorDrawerModuleRegisterValuePacket(List<byte> data)
        {
            if (IsRegisterValuePacket(data))
            {
                RegisterValuePacket rev = new RegisterValuePacket(data);
                if (rev.Address.Type == Constants.ControllerType.NonSensorDrawerModule)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsFlexRegisterValuePacket(List<byte> data)
        {
            if (IsRegisterValuePacket(data))
            {
                RegisterValuePacket rev = new RegisterValuePacket(data);
                if (rev.Address.Type == Constants.ControllerType.Flex)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsSupplyTowerRegisterValuePacket(List<byte> data)
        {
            if (IsRegisterValuePacket(data))
            {
                RegisterValuePacket rev = new RegisterValuePacket(data);
                if (rev.Address.Type == Constants.ControllerType.SupplyTower)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsSIARegisterValuePacket(List<byte> data)
        {
            if (IsRegisterValuePacket(data))
            {
                RegisterValuePacket rev = new RegisterValuePacket(data);
                if (rev.Address.Type == Constants.ControllerType.SIA)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsELMRegisterValuePacket(List<byte> data)
        {
            if (IsRegisterValuePacket(data))
            {
                RegisterValuePacket rev = new RegisterValuePacket(data);
                if (rev.Address.Type == Constants.ControllerType.ELM)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region - UserAssignHexPacket checks -
        /// <summary>
        /// Needs exactly 16 bytes with 129 and 90 in the last two positions. This is tested before
        /// every other type in TryToConvert, so it outranks the other 16-byte layouts.
        /// </summary>
        private static bool IsUserAssignHex(List<byte> data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Count == 16)
            {
                if (data[14] == 129 && data[15] == 90)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
