using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ClientPlatform.Windows
{
    /// <summary>
    /// The workstation's own Windows power plan (the one whose name holds "RalteRen"): finding,
    /// selecting and checking it through powrprof.
    /// </summary>
    public static class DC_PowerProfile
    {
        private const string PlanName = "RalteRen";
        private const uint ACCESS_SCHEME = 16;

        [DllImport("powrprof.dll")]
        private static extern uint PowerEnumerate(IntPtr rootPowerKey, IntPtr schemeGuid, IntPtr subGroupOfPowerSettingGuid, uint accessFlags, uint index, ref Guid buffer, ref uint bufferSize);

        [DllImport("powrprof.dll", CharSet = CharSet.Unicode)]
        private static extern uint PowerReadFriendlyName(IntPtr rootPowerKey, ref Guid schemeGuid, IntPtr subGroupOfPowerSettingGuid, IntPtr powerSettingGuid, StringBuilder buffer, ref uint bufferSize);

        [DllImport("powrprof.dll")]
        private static extern uint PowerGetActiveScheme(IntPtr userRootPowerKey, out IntPtr activePolicyGuid);

        [DllImport("powrprof.dll")]
        private static extern uint PowerSetActiveScheme(IntPtr userRootPowerKey, ref Guid schemeGuid);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// Makes the workstation plan the active one when activate is set. False when there is no
        /// such plan or Windows refuses.
        /// </summary>
        public static bool SelectRalteRenProfile(bool activate)
        {
            Guid? plan = FindPlan();
            if (plan == null)
                return false;
            if (!activate)
                return true;
            Guid guid = plan.Value;
            return PowerSetActiveScheme(IntPtr.Zero, ref guid) == 0;
        }

        /// <summary>
        /// True when the workstation plan is the active one.
        /// </summary>
        public static bool IsDC_PP_Selected()
        {
            Guid? plan = FindPlan();
            IntPtr active;
            if (plan == null || PowerGetActiveScheme(IntPtr.Zero, out active) != 0)
                return false;
            Guid activeGuid = (Guid)Marshal.PtrToStructure(active, typeof(Guid));
            LocalFree(active);
            return activeGuid == plan.Value;
        }

        private static Guid? FindPlan()
        {
            Guid scheme = Guid.Empty;
            uint size = (uint)Marshal.SizeOf(typeof(Guid));
            for (uint i = 0; PowerEnumerate(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ACCESS_SCHEME, i, ref scheme, ref size) == 0; i++)
            {
                var name = new StringBuilder(256);
                uint nameSize = (uint)name.Capacity * 2;
                if (PowerReadFriendlyName(IntPtr.Zero, ref scheme, IntPtr.Zero, IntPtr.Zero, name, ref nameSize) == 0
                    && name.ToString().IndexOf(PlanName, StringComparison.OrdinalIgnoreCase) >= 0)
                    return scheme;
            }
            return null;
        }
    }
}
