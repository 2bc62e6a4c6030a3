using System;

namespace ralvario
{
    /// How an object is stored in the cloud: its key suffix and how to open it

    [Flags]
    public enum CloudFeatures
    {
        NONE = 0,
        COMPRESS = 1,
        ENCRYPT = 2,
        COMPRESSPARTIAL = 4,
        ARCHIVE = 8
    }
}
