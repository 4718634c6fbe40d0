// Stand-in for the LEADTOOLS image processing commands (namespaces Leadtools.ImageProcessing and
// Leadtools.ImageProcessing.Core) that CRystalViewNetCOM runs.
using System;

namespace Leadtools.ImageProcessing
{
    /// <summary>
    /// Run here leaves the image unchanged for RasterCommand and WindowLevelCommand, unlike
    /// LEADTOOLS, where running a WindowLevelCommand window-levels the image.
    /// </summary>
    public class RasterCommand
    {
        public virtual void Run(RasterImage image)
        {
        }
    }
}

namespace Leadtools.ImageProcessing.Core
{
    // The lowest and the highest bit set in any sample.
    public class MinMaxBitsCommand : RasterCommand
    {
        public int MinimumBit { get; private set; }
        public int MaximumBit { get; private set; }

        public override void Run(RasterImage image)
        {
            int all = 0;
            foreach (ushort p in image.Pixels)
            {
                all |= p;
            }
            MinimumBit = MaximumBit = 0;
            if (all == 0)
                return;
            while ((all & (1 << MinimumBit)) == 0)
                MinimumBit++;
            for (MaximumBit = 15; (all & (1 << MaximumBit)) == 0; MaximumBit--)
            {
            }
        }
    }

    public class MinMaxValuesCommand : RasterCommand
    {
        public int MinimumValue { get; private set; }
        public int MaximumValue { get; private set; }

        public override void Run(RasterImage image)
        {
            MinimumValue = ushort.MaxValue;
            MaximumValue = 0;
            foreach (ushort p in image.Pixels)
            {
                MinimumValue = Math.Min(MinimumValue, p);
                MaximumValue = Math.Max(MaximumValue, p);
            }
        }
    }

    public class WindowLevelCommand : RasterCommand
    {
    }
}
