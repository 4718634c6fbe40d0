/* Stand-in for SegmentImage.dll, the segmentation library that gives a scan's exposure value (EIV).
 * Mapped for Mono in CRystalViewNetCOM.dll.config. The value is the mean of the 16-bit samples it is
 * given; an empty image fails. Its file version, read through the version.dll stand-in, is
 * FileVersion below. A C bool crosses P/Invoke as a 4-byte int. */

const char FileVersion[] = "2.1.0.0";

int SegmentImageGetEIV(const unsigned short *image, int width, int height, int resolution, int isTSeries, int *EIV)
{
    long long sum = 0, count = (long long)width * height;
    if (image == 0 || width <= 0 || height <= 0)
        return 0;
    for (long long i = 0; i < count; i++)
        sum += image[i];
    *EIV = (int)(sum / count);
    return 1;
}
