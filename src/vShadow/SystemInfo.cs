using System;

namespace vShadow
{
    // Сведения о системе для выбора агента Volume Shadow Copy (32 или 64 бит)
    class SystemInfo
    {
        public bool Is64Bit
        {
            get { return Environment.Is64BitOperatingSystem; }
        }
    }
}
