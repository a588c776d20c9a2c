using Xunit;

namespace Mosaic.Tests
{
    public class EdgeTests
    {
        private static byte[] Picture(int width, int height, int left, int top, int size, byte inside, byte outside)
        {
            byte[] pixels = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    byte value = x >= left && x < left + size && y >= top && y < top + size ? inside : outside;
                    int i = (y * width + x) * 4;
                    pixels[i] = pixels[i + 1] = pixels[i + 2] = value;
                    pixels[i + 3] = 255;
                }
            }
            return pixels;
        }

        private static int CountEdges(CannyEdgeDetector detector, int left, int top, int right, int bottom)
        {
            int count = 0;
            for (int x = left; x < right; x++)
            {
                for (int y = top; y < bottom; y++)
                {
                    if (detector.edgeMap[x, y] == 255)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        [Fact]
        public void EdgesLieOnlyOnTheOutlineOfAShape()
        {
            CannyEdgeDetector detector = new CannyEdgeDetector(Picture(40, 30, 10, 8, 14, 255, 0), 240f, 235f, 5, 1f);
            Assert.Equal(40, detector.ImageWidth);
            Assert.Equal(30, detector.ImageHeight);
            Assert.True(CountEdges(detector, 0, 0, 40, 30) > 40);
            Assert.Equal(0, CountEdges(detector, 13, 11, 21, 19));
            Assert.Equal(0, CountEdges(detector, 0, 0, 7, 30));
            Assert.Equal(0, CountEdges(detector, 27, 0, 40, 30));
            Assert.Equal(0, CountEdges(new CannyEdgeDetector(Picture(40, 30, 0, 0, 0, 0, 128), 40f, 35f, 5, 1f), 0, 0, 40, 30));
        }

        [Fact]
        public void WeakEdgesAreFoundOnlyInTheLowerPasses()
        {
            byte[] faint = Picture(40, 30, 10, 8, 14, 60, 0);
            Assert.Equal(0, CountEdges(new CannyEdgeDetector(faint, 240f, 235f, 5, 1f), 0, 0, 40, 30));
            Assert.True(CountEdges(new CannyEdgeDetector(faint, 120f, 115f, 5, 1f), 0, 0, 40, 30) > 0);
        }
    }
}
