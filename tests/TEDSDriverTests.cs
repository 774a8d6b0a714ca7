/*
 * Builds synthetic TEDS bit buffers with TedsPacker and checks what ResolverTEDSData decodes from
 * them. The tests cover the basic block, sensitivity and unit for templates 25 and 27, nested
 * selects and template properties, the static value conversions, and failure on a buffer that is
 * too short. Each test chains Put and Skip calls in the exact field order the decoder reads.
 * Inserting or resizing one field therefore shifts every later field.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Starts all zero, so bits that are skipped or never written decode as 0.
        /// </summary>
        private readonly byte[] buffer;
        /// <summary>
        /// Bit index where the next field ends. It only moves down, and byte i/8 holds bit i at
        /// mask 0x80 &gt;&gt; (i % 8).
        /// </summary>
        private int position;

        public TedsPacker(int bytes)
        {
            buffer = new byte[bytes];
            // The last byte is left out. For 32 bytes the first field ends at bit 248, so bits 248
            // to 255 stay zero.
            position = bytes * 8 - 8;
        }

        public byte[] Bytes => buffer;

        public TedsPacker Put(int value, int bits)
        {
            // A field takes bits [position, position + bits), with its top bit at the lowest
            // index. For example, in a 32-byte packer Put(12345, 14) fills bits 234 to 247, in
            // bytes 29 and 30.
            position -= bits;
            for (int i = 0; i < bits; i++)
            {
                // Only the low bits of value are written, so a value wider than the field loses
                // its high bits.
                if (((value >> (bits - 1 - i)) & 1) == 1)
                {
                    buffer[(position + i) / 8] |= (byte)(0x80 >> ((position + i) % 8));
                }
            }
            return this;
        }

        public TedsPacker Skip(int bits)
        {
            // Moves past bits without setting them, leaving zeros that the decoder must step over.
            position -= bits;
            return this;
        }

        /// <summary>
        /// The basic block (manufacturer 12345, model 23456, version C42, serial 9876543), the
        /// selector and the template ID.
        /// </summary>
        public static TedsPacker Basic(int bytes, int templateId)
        {
            // Packs 74 bits: 64 for the basic block, 2 for the selector (here 0) and 8 for the
            // template ID. The test expects version letter 3 to decode as C.
            return new TedsPacker(bytes).Put(12345, 14).Put(23456, 15).Put(3, 5).Put(42, 6)
                .Put(9876543, 24).Put(0, 2).Put(templateId, 8);
        }
    }

    public class TEDSDriverTests
    {
        private static void AssertClose(double expected, string actual)
        {
            // Compares the ratio to 1 to nine decimals, a relative tolerance that suits values
            // such as 1.0003^40000, whose magnitude varies widely. The expected value must not be
            // zero.
            Assert.Equal(1, double.Parse(actual) / expected, 9);
        }

        private static Property Find(List<Property> properties, string name)
        {
            // Returns null when no property has the name, so a missing field shows up as a
            // NullReferenceException in the assertion.
            return properties.Find(t => t.Name == name);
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
        }

        [Fact]
        public void AccelerometerSensitivityIsSensAtRef()
        {
            // After template ID 25, packs two zero selector bits followed by the 16-bit
            // sensitivity code 40000.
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
            // The expected values work out as follows: 15 + 0.5 * 4 = 17; 0.35 * (1 + 2 *
            // 0.0175)^2, where 1 + 2 * 0.0175 = 1.035; day 365 counted from 1998-01-01 is
            // 1999-01-01, since 1998 has 365 days; fifteen bits give three characters.
            Assert.Equal(17, TEDSDriver.ToConRes(15, 0.5, 4));
            Assert.Equal(0.35 * 1.035 * 1.035, TEDSDriver.ToConRelRes(0.35, 0.0175, 2), 12);
            Assert.Equal(new DateTime(1999, 1, 1), TEDSDriver.ToDateTime(365));
            Assert.Equal("CA@", TEDSDriver.ToChr5("000110000111111"));
        }

        /// <summary>
        /// The calibration fields that both templates end with, as the tests pack them: date 3000
        /// days after 1998-01-01, initials "ABC", period 365 days, location 1234.
        /// </summary>
        private static void AssertCalibration(List<Property> properties)
        {
            // 3000 days after 1998-01-01: 2922 days reach 2006-01-01, and 78 more give March 20.
            // Both sides use ToString, so the current culture formats them alike.
            Assert.Equal(new DateTime(2006, 3, 20).ToString(), Find(properties, "%CalDate").Value);
            Assert.Equal("ABC", Find(properties, "%CalInitials").Value);
            Assert.Equal("365", Find(properties, "%CalPeriod").Value);
            Assert.Equal("1234", Find(properties, "%MeasID").Value);
            Assert.Equal("-", Find(properties, "%MeasID").Units);
        }

        [Fact]
        public void Template25SkipsTheTransferFunctionBits()
        {
            // The 38 skipped bits stay zero. The fields after them must still decode to the
            // expected values, which holds only if the decoder steps over exactly that many bits.
            byte[] buffer = TedsPacker.Basic(32, 25).Put(0, 1).Put(0, 1).Put(40000, 16).Put(200, 8)
                .Put(2, 2).Put(10, 6).Put(1, 1).Put(1, 1).Skip(38)
                .Put(100, 8).Put(10, 5).Put(3000, 16).Put(1091, 15).Put(365, 12).Put(1234, 11).Bytes;

            Template template = TEDSDriver.ResolverTEDSData(buffer).Template;

            Assert.Equal(25, template.TemplateID);
            // Selects nest: the first select holds Extended Functionality as its InnerSelect.
            Assert.Equal("Extended Functionality", template.Selects[0].InnerSelect.Description);
            Assert.Equal(1, template.Selects.Find(t => t.Description == "Transfer Function").Case);
            Assert.Equal("z", Find(template.Properties, "%Direction").Value);
            AssertClose(0.1 * Math.Pow(1.2, 10), Find(template.Properties, "%Weight").Value);
            Assert.Equal("1", Find(template.Properties, "%ACDCCoupling").Value);
            AssertClose(0.35 * Math.Pow(1.035, 100), Find(template.Properties, "%Reffreq").Value);
            AssertClose(20, Find(template.Properties, "%RefTemp").Value);
            AssertCalibration(template.Properties);
        }

        [Fact]
        public void Template27DecodesItsOptionalBlocks()
        {
            // Needs 34 bytes. The fields take 259 bits, and the 8 skipped at the end make 267,
            // more than the 256 bits of 32 bytes.
            byte[] buffer = TedsPacker.Basic(34, 27).Put(1, 1).Put(2, 2).Put(1, 1).Put(30000, 16)
                .Put(50000, 16).Put(100, 8).Put(1, 2)
                .Put(1, 1).Put(1000, 10).Put(2, 2).Put(1, 2).Put(254, 8)
                .Put(1, 1).Put(1, 1).Put(100, 7).Put(100, 8).Put(100, 7).Put(100, 8).Put(200, 8)
                .Put(100, 8).Put(62, 6).Put(100, 7)
                .Put(1, 1).Put(3000, 16).Put(1091, 15).Put(365, 12).Put(1234, 11).Bytes;

            TEDSDriver teds = TEDSDriver.ResolverTEDSData(buffer);
            Template template = teds.Template;

            // With this selector the sensitivities appear as the two %Sens@Ref properties of the
            // first select, and no single Sensibility or Unit is set.
            Assert.Null(teds.Sensibility);
            Assert.Null(teds.Unit);
            List<Property> sensitivities = template.Selects[0].Properties;
            AssertClose(1E-5 * Math.Pow(1.0002, 30000), Find(sensitivities, "%Sens@Ref[“01”]").Value);
            AssertClose(1E-5 * Math.Pow(1.0002, 50000), Find(sensitivities, "%Sens@Ref[“10”]").Value);
            List<Property> systemTest = template.Selects[1].Properties;
            AssertClose(-100, Find(systemTest, "%TestGain").Value);
            Assert.Equal("Random", Find(systemTest, "%MicType").Value);
            List<Property> transferFunction = template.Selects[2].Properties;
            // This property is looked up by Description rather than by Name.
            AssertClose(10_000 * Math.Pow(1.06, 62),
                transferFunction.Find(t => t.Description == "2nd resonance freq (F res)").Value);
            Assert.Equal("_28", Find(template.Properties, "%Refpol").Value);
            Assert.Equal("negative", Find(template.Properties, "%Sign").Value);
            AssertCalibration(template.Properties);
        }

        [Fact]
        public void ForceSensorAndUnknownTemplateReportNoSensitivityAndAShortBufferThrows()
        {
            // The test expects a 1 in the first bit after template ID 25 to select the force
            // sensor case.
            TEDSDriver force = TEDSDriver.ResolverTEDSData(TedsPacker.Basic(32, 25).Put(1, 1).Bytes);
            TEDSDriver unknown = TEDSDriver.ResolverTEDSData(TedsPacker.Basic(32, 26).Bytes);

            foreach (TEDSDriver teds in new[] { force, unknown })
            {
                Assert.Equal(9876543, teds.BasicTeds.SerialNumber);
                Assert.Null(teds.Sensibility);
                Assert.Null(teds.Unit);
            }
            // 8 bytes leave 56 usable bits, fewer than the 74 that Basic packs, so the decoder is
            // expected to throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => TEDSDriver.ResolverTEDSData(new byte[8]));
        }
    }
}
