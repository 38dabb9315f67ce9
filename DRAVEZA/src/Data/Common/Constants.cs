namespace DRAVEZA.Data.Common
{
    /// <summary>
    /// The enums that the commands, creators and packets share. The position enums carry the
    /// number the caller passed; callers cast any int into them.
    /// </summary>
    public static class Constants
    {
        public enum CommandStatus
        {
            NotStarted,
            InProgess,
            Success,
            Timeout,
            Unknown
        }

        /// <summary>
        /// The first byte of a controller address names the controller type.
        /// </summary>
        public enum ControllerType : byte
        {
            NonSensorDrawerModule = 0x06,
            DrawerModule = 0x0A,
            ELM = 0x0B,
            SupplyTower = 0x0C,
            Flex = 0x1A,
            SIA = 0x2A
        }

        public enum FlexDrawer : byte
        {
        }

        public enum SensorDrawerModuleDrawer : byte
        {
        }

        public enum NonSensorDrawerModuleDrawer : byte
        {
        }

        public enum SIADrawer : byte
        {
        }

        public enum SIAPosition : byte
        {
        }

        public enum ELM : byte
        {
        }

        public enum SupplyCabinetTower : byte
        {
        }
    }
}
