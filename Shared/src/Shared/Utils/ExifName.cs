namespace Shared.Utils
{
    /// <summary>
    /// EXIF property tags read by ExifInfo (values are the tag ids).
    /// </summary>
    public enum ExifName
    {
        ImageWidth = 0x0100,
        ImageLength = 0x0101,
        ImageDescription = 0x010E,
        Make = 0x010F,
        Model = 0x0110,
        Orientation = 0x0112,
        XResolution = 0x011A,
        YResolution = 0x011B,
        ResolutionUnit = 0x0128,
        Software = 0x0131,
        DateTime = 0x0132,
        Artist = 0x013B,
        Copyright = 0x8298,
        DateTimeOriginal = 0x9003,
        DateTimeDigitized = 0x9004
    }
}
