using System;
using TEDS;
using Xunit;

namespace TEDS.Tests
{
    /// <summary>
    /// Packs TEDS fields the way ResolverTEDSData reads them: most significant bit first, from the
    /// end of the buffer backwards, after the skipped last byte.
    /// </summary>
    internal class TedsPacker
    {
        private readonly byte[] buffer;
        private int position;

        public TedsPacker(int bytes)
        {
            buffer = new byte[bytes];
            position = bytes * 8 - 8;
        }

        public byte[] Bytes => buffer;

        public TedsPacker Put(int value, int bits)
        {
            position -= bits;
            for (int i = 0; i < bits; i++)
            {
                if (((value >> (bits - 1 - i)) & 1) == 1)
                {
                    buffer[(position + i) / 8] |= (byte)(0x80 >> ((position + i) % 8));
                }
            }
            return this;
        }

        public TedsPacker Skip(int bits)
        {
            position -= bits;
            return this;
        }

        /// <summary>
        /// The basic block (manufacturer 12345, model 23456, version C42, serial 9876543), the
        /// selector and the template ID.
        /// </summary>
        public static TedsPacker Basic(int bytes, int templateId)
        {
            return new TedsPacker(bytes).Put(12345, 14).Put(23456, 15).Put(3, 5).Put(42, 6)
                .Put(9876543, 24).Put(0, 2).Put(templateId, 8);
        }
    }

    public class TEDSDriverTests
    {
        private static void AssertClose(double expected, string actual)
        {
            Assert.Equal(1, double.Parse(actual) / expected, 9);
        }

        [Fact]
        public void BasicTedsDecodesEachField()
        {
            TEDSDriver teds = TEDSDriver.ResolverTEDSData(TedsPacker.Basic(32, 26).Bytes);

            Assert.Equal(12345, teds.BasicTeds.ManufacturerID);
            Assert.Equal(23456, teds.BasicTeds.ModelNumber);
            Assert.Equal("C", teds.BasicTeds.VersionLetter);
            Assert.Equal(42, teds.BasicTeds.VersionNumber);
            Assert.Equal(9876543, teds.BasicTeds.SerialNumber);
            // An unknown template ID reports no sensitivity.
            Assert.Null(teds.Sensibility);
            Assert.Null(teds.Unit);
        }

        [Fact]
        public void AccelerometerSensitivityIsSensAtRef()
        {
            byte[] buffer = TedsPacker.Basic(32, 25).Put(0, 1).Put(0, 1).Put(40000, 16).Bytes;

            TEDSDriver teds = TEDSDriver.ResolverTEDSData(buffer);

            AssertClose(5E-7 * Math.Pow(1.0003, 40000), teds.Sensibility);
            Assert.Equal("V/(m/s²)", teds.Unit);
        }

        [Fact]
        public void MicrophoneSensitivityIsSensAtRef()
        {
            byte[] buffer = TedsPacker.Basic(32, 27).Put(0, 1).Put(65534, 16).Bytes;

            TEDSDriver teds = TEDSDriver.ResolverTEDSData(buffer);

            AssertClose(1E-5 * Math.Pow(1.0002, 65534), teds.Sensibility);
            Assert.Equal("V/Pa", teds.Unit);
        }

        [Fact]
        public void ValueEncodingsConvert()
        {
            Assert.Equal(17, TEDSDriver.ToConRes(15, 0.5, 4));
            Assert.Equal(0.35 * 1.035 * 1.035, TEDSDriver.ToConRelRes(0.35, 0.0175, 2), 12);
            Assert.Equal(new DateTime(1999, 1, 1), TEDSDriver.ToDateTime(365));
            Assert.Equal("CA@", TEDSDriver.ToChr5("000110000111111"));
        }

        [Fact]
        public void ForceSensorAndShortBufferReportNoSensitivity()
        {
            TEDSDriver force = TEDSDriver.ResolverTEDSData(TedsPacker.Basic(32, 25).Put(1, 1).Bytes);

            Assert.Equal(9876543, force.BasicTeds.SerialNumber);
            Assert.Null(force.Sensibility);
            Assert.Null(force.Unit);
            Assert.Throws<ArgumentOutOfRangeException>(() => TEDSDriver.ResolverTEDSData(new byte[8]));
        }
    }
}
