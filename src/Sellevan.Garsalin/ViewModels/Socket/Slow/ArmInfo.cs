/*
 * Processor, memory and disk readings from arm_info_slow. Usage values bind as whole numbers, and
 * free space binds as megabytes.
 */
using Newtonsoft.Json;

namespace Sellevan.Garsalin.ViewModels.Socket.Slow
{
    public class ArmInfo
    {
        [JsonProperty("cpu_usage")]
        public int CpuUsage { get; set; }

        [JsonProperty("memory_usage")]
        public int MemoryUsage { get; set; }

        [JsonProperty("memory_free_mb")]
        public double MemoryFreeMb { get; set; }

        [JsonProperty("disk_usage")]
        public int DiskUsage { get; set; }

        [JsonProperty("disk_free_mb")]
        public double DiskFreeMb { get; set; }
    }
}
