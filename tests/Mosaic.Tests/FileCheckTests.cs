using System.Linq;
using System.Text;
using Xunit;

namespace Mosaic.Tests
{
    public class FileCheckTests
    {
        [Fact]
        public void ProjectFileChecksCompareWholeRangesAndHashParts()
        {
            Assert.Equal(new byte[] { 0x0a, 0xff, 0x10 }, GeometryHelpers.ToBytes("0aff10"));
            Assert.Empty(GeometryHelpers.ToBytes(""));

            byte[] file = Encoding.UTF8.GetBytes("header and body");
            Assert.True(GeometryHelpers.BytesEqual(file, 7, 3, Encoding.UTF8.GetBytes("and"), 0, 3));
            Assert.False(GeometryHelpers.BytesEqual(file, 7, 3, Encoding.UTF8.GetBytes("ant"), 0, 3));
            Assert.False(GeometryHelpers.BytesEqual(file, 7, 3, Encoding.UTF8.GetBytes("and "), 0, 4));

            byte[] hash = GeometryHelpers.ComputeHashRange(file, 7, 3);
            Assert.Equal(16, hash.Length);
            Assert.Equal(GeometryHelpers.ComputeHash(file.Skip(7).Take(3).ToArray()), hash);
            Assert.NotEqual(GeometryHelpers.ComputeHash(file), hash);
        }
    }
}
