/*
 * Describes one firmware file: its kind, file name and size, its version as a number and as text,
 * and whether it needs downloading.
 */
using System;

namespace NodeV2.Service.Interface
{
    public class FirmwareFileInfo
    {
        public FirmwareType Type { get; set; }

        public string Filename { get; set; }
        public long FileSize { get; set; }

        public double Version { get; set; }
        public string VersionString { get; set; }

        public bool NeedDownload { get; set; }
    }
}
