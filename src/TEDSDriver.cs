/*
 * Decodes a raw TEDS byte buffer into plain objects. ResolverTEDSData turns the bytes into one
 * string of '0' and '1' characters and passes it to ResolverBasicTEDS and ResolverTemplateTEDS,
 * which read fixed-width fields backwards from the end of that string. The basic part fills a
 * BasicTeds record. The template part reads a selector and a template ID and, for IDs 25 and 27
 * only, calls a per-template decoder that appends Select and Property entries to a Template. Each
 * decoder moves its offset down field by field, and each optional block shifts every later field
 * by its length, so field order and widths must match the bit layout exactly. Numbers are scaled
 * by ToConRes or ToConRelRes, dates by ToDateTime and text by ToChr5, all stored as strings, and a
 * found sensitivity property is finally copied to Sensibility and Unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TEDS
{
    /// <summary>
    /// Meaning of the single transducer-type bit in template 25; a 1-bit value can only be 0 or 1,
    /// so the cast always lands on one of these two members.
    /// </summary>
    public enum EnumAccelerationOrForce
    {
        Acceleration = 0,
        Force = 1,
    }

    /// <summary>
    /// Cast from a 2-bit field in template 25. The raw value 3 has no member, so its ToString
    /// yields "3" rather than a letter.
    /// </summary>
    public enum DirectionEnum
    {
        x = 0,
        y = 1,
        z = 2
    }


    /// <summary>
    /// Cast from a 2-bit field in template 27; the four members cover every possible 2-bit value,
    /// so ToString always returns a name.
    /// </summary>
    public enum MicType
    {
        Free = 0,
        Press = 1,
        Random = 2,
        Other = 3
    }

    /// <summary>
    /// Cast from a 2-bit field in template 27. The member names use underscores for the size, e.g.
    /// raw value 2 becomes "_1_4", and that name is what ends up in Property.Value.
    /// </summary>
    public enum MicSize
    {
        _1 = 0,
        _1_2 = 1,
        _1_4 = 2,
        _1_8 = 3
    }

    /// <summary>
    /// Only three members for a 2-bit field, so a raw value of 3 is stored as the string "3".
    /// </summary>
    public enum RefpolEnum
    {
        Prepolarized = 0,
        _28 = 1,
        _200v = 2
    }

    /// <summary>
    /// Cast from a 1-bit field, so both possible values have a member.
    /// </summary>
    public enum RespType
    {
        Actuator = 0,
        Corrected = 1
    }

    /// <summary>
    /// Used only by template 27; template 25 stores the raw 0 or 1 for its sign instead of these
    /// names.
    /// </summary>
    public enum SignEnum
    {
        positive = 0,
        negative = 1
    }

    /// <summary>
    /// Holds one decoded result. Instances come from the static ResolverTEDSData; the scaling
    /// helpers are public and static so callers can apply the same conversions to their own raw
    /// values.
    /// </summary>
    public class TEDSDriver
    {
        /// <summary>
        /// CHR5 lookup table with 32 entries, indexed by a 5-bit code, so every value 0–31 is in
        /// range; code 0 maps to a space. Used by ResolverBasicTEDS and ToChr5.
        /// </summary>
        private static readonly string[] Chr5Values = new string[] {
                                                            " ", "A", "B", "C", "D", "E", "F", "G",
                                                            "H", "I", "J", "K", "L", "M", "N", "O",
                                                            "P", "Q", "R", "S", "T", "U", "V", "W",
                                                            "X", "Y", "Z", ",", ".", "/", "_", "@"
                                                        };

        /// <summary>
        /// Always set by ResolverTEDSData, since ResolverBasicTEDS either returns a record or
        /// throws.
        /// </summary>
        public BasicTeds BasicTeds { get; set; }

        /// <summary>
        /// Never null after ResolverTEDSData; for template IDs other than 25 and 27 its Selects and
        /// Properties lists are empty.
        /// </summary>
        public Template Template { get; set; }

        /// <summary>
        /// 传感灵敏度
        /// </summary>
        public string Sensibility { get; set; }

        /// <summary>
        /// Set only when the sensitivity property is found and its Units is non-empty; otherwise it
        /// stays null.
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Builds the bit string once, decodes the basic and template parts from it, then searches
        /// the template's Selects for the sensitivity. Any buffer too short for an offset makes
        /// Substring throw inside the resolvers, and that exception propagates to the caller.
        /// </summary>
        public static TEDSDriver ResolverTEDSData(byte[] buffer)
        {
            StringBuilder builder = new StringBuilder();

            //将数据转换成一个二进制的串
            for (int i = 0; i < buffer.Length; i++)
            {
                // Convert.ToString(byte, 2) drops leading zeros, so PadLeft restores each byte to
                // exactly 8 characters; without it every fixed offset would shift. For example,
                // the byte 0x05 becomes "00000101".
                builder.Append(Convert.ToString(buffer[i], 2).PadLeft(8, '0'));
            }

            // The string length is 8 × buffer.Length, and every resolver measures its offsets back
            // from this length, so bytes at the start of the buffer are the last ones reached.
            string binaryStr = builder.ToString();

            TEDSDriver result = new TEDSDriver();

            //解析通用部分
            result.BasicTeds = ResolverBasicTEDS(binaryStr);


            //解析模版部分
            Template template = ResolverTemplateTEDS(binaryStr);
            result.Template = template;

            //解析灵敏度
            if (template != null)
            {
                Property sensProperty = null;
                var templatesName = "";
                // Chooses the description to search for. For any other template ID the empty
                // string matches every description through Contains, but those templates have no
                // Selects, so Find returns null and nothing is set.
                if (template.TemplateID == 25)
                {
                    // The trailing space still matches "Transducer Type", the first Select that
                    // template 25 adds.
                    templatesName = "Transducer ";

                }
                else if (template.TemplateID == 27)
                {
                    templatesName = "Extended Functionality";
                }

                // Find returns the first Select whose description contains the text; for template
                // 27 that is the extended-functionality Select, added before the others.
                Select sensSelect = template.Selects.Find(t => t.Description.Contains(templatesName));
                // In template 25 the outer Select never has Properties; the sensitivity sits in
                // its InnerSelect, which exists only for acceleration transducers. For a force
                // transducer InnerSelect is null, the outer Select is kept, and the next check
                // fails.
                if (sensSelect != null && sensSelect.Properties == null && sensSelect.InnerSelect != null)
                {
                    sensSelect = sensSelect.InnerSelect;
                }
                if (sensSelect != null && sensSelect.Properties != null)
                {
                    // Exact name match. Template 27 with extended functionality 1 names its values
                    // "%Sens@Ref[“01”]" and "%Sens@Ref[“10”]", so neither matches and Sensibility
                    // stays null; template 25 has this property only when its
                    // extended-functionality bit is 0.
                    sensProperty = sensSelect.Properties.Find(t => t.Name == "%Sens@Ref");
                }

                if (sensProperty != null)
                {
                    // The value is the scaled double already turned into text by ToString in the
                    // decoder, so its decimal separator follows the current culture.
                    result.Sensibility = sensProperty.Value;
                    if (!string.IsNullOrEmpty(sensProperty.Units))
                    {
                        result.Unit = sensProperty.Units;
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Reads five fields moving toward the start of the string: after skipping the last 8
        /// characters it takes ManufacturerID (14 bits), ModelNumber (15), VersionLetter (5, a CHR5
        /// code), VersionNumber (6) and SerialNumber (24), 64 bits in all. Each field is parsed
        /// most significant bit first, in string order.
        /// </summary>
        private static BasicTeds ResolverBasicTEDS(string binaryStr)
        {
            BasicTeds basicTeds = new BasicTeds();

            // Worked example for a 32-byte buffer (256 characters): temp = 256 − 8 − 14 = 234, so
            // ManufacturerID is characters 234 to 247.
            int temp = binaryStr.Length - 8 - 14;
            basicTeds.ManufacturerID = Convert.ToInt32(binaryStr.Substring(temp, 14), 2);

            temp = temp - 15;
            // Continuing the example, temp = 219, so ModelNumber is characters 219 to 233.
            basicTeds.ModelNumber = Convert.ToInt32(binaryStr.Substring(temp, 15), 2);

            temp = temp - 5;
            int temp_chr5 = Convert.ToInt32(binaryStr.Substring(temp, 5), 2);
            // A 5-bit value is 0–31, always a valid index into the 32-entry table.
            basicTeds.VersionLetter = Chr5Values[temp_chr5];

            temp = temp - 6;
            basicTeds.VersionNumber = Convert.ToInt32(binaryStr.Substring(temp, 6), 2);

            temp = temp - 24;
            // 24 bits fit in Int32 without overflow. A buffer shorter than 72 bits
            // makes Substring throw here, since temp becomes negative.
            basicTeds.SerialNumber = Convert.ToInt32(binaryStr.Substring(temp, 24), 2);

            return basicTeds;
        }

        /// <summary>
        /// Starts just below the 8 skipped bits and the 64 basic bits, reads a 2-bit Selector and
        /// an 8-bit TemplateID, then dispatches. Any other ID returns a Template holding only those
        /// two numbers.
        /// </summary>
        private static Template ResolverTemplateTEDS(string binaryStr)
        {
            Template template = new Template();

            // For a 256-character string temp = 256 − 8 − 64 − 2 = 182, so Selector is characters
            // 182 and 183.
            int temp = binaryStr.Length - 8 - 64 - 2;
            template.Selector = Convert.ToInt32(binaryStr.Substring(temp, 2), 2);

            temp = temp - 8;
            // In the same example TemplateID is characters 174 to 181.
            template.TemplateID = Convert.ToInt32(binaryStr.Substring(temp, 8), 2);

            if (template.TemplateID == 25)
            {
                ResolverTemplateIDFor25(template, binaryStr);
            }
            else if (template.TemplateID == 27)
            {
                ResolverTemplateIDFor27(template, binaryStr);
            }
            return template;
        }

        /// <summary>
        /// Decodes template 25 from the position just below the selector and ID. Branching bits
        /// become Selects and fixed fields become Properties. Optional blocks are counted in
        /// len_for_transType and len_for_transFunc, and each later offset subtracts them, so a
        /// field after an optional block lands in the right place only if those counts match the
        /// bits actually read.
        /// </summary>
        private static void ResolverTemplateIDFor25(Template template, string binaryStr)
        {
            // The −10 covers the 2-bit selector and 8-bit template ID; the −1 is the width of the
            // transducer-type bit itself. For 256 characters this gives 173.
            int temp = binaryStr.Length - 8 - 64 - 10 - 1;

            int transducerType = Convert.ToInt32(binaryStr.Substring(temp, 1), 2);
            EnumAccelerationOrForce enumAccelerationOrForce = (EnumAccelerationOrForce)transducerType;

            Select select_transducerType = new Select()
            {
                Description = "Transducer Type",
                Case = transducerType,
                Casedescription = enumAccelerationOrForce.ToString(),
                Bits = 1
            };
            template.Selects.Add(select_transducerType);

            // Bits consumed below the transducer-type bit: 0 for force, 1 for acceleration with
            // extended functionality 1, and 25 (1 + 16 + 8) for acceleration with it 0.
            int len_for_transType = 0;

            switch (enumAccelerationOrForce)
            {
                case EnumAccelerationOrForce.Acceleration:
                    int temp_inner = temp - 1;

                    // The extended-functionality bit sits immediately below the transducer-type
                    // bit.
                    int ext_func = Convert.ToInt32(binaryStr.Substring(temp_inner, 1), 2);

                    // Attached to the outer Select rather than to template.Selects, which is where
                    // ResolverTEDSData looks for it.
                    select_transducerType.InnerSelect = new Select()
                    {
                        Description = "Extended Functionality",
                        Case = ext_func,
                        Casedescription = "None",
                        Bits = 1
                    };
                    len_for_transType++;

                    // Only value 0 carries the sensitivity and high-pass fields; with 1 nothing
                    // more is read here and the consumed length stays 1.
                    if (ext_func == 0)
                    {
                        temp_inner = temp_inner - 16;
                        int sensitivity_temp = Convert.ToInt32(binaryStr.Substring(temp_inner, 16), 2);

                        // ToConRelRes gives 5E-7 × 1.0003^n: n = 0 gives 5E-7 and n = 10000 gives
                        // about 1.004E-5 V/(m/s²).
                        double sensitivity = ToConRelRes(0.000_000_5, 0.000_15, sensitivity_temp);

                        select_transducerType.InnerSelect.Properties = new List<Property>();
                        select_transducerType.InnerSelect.Properties.Add(
                            new Property()
                            {
                                Name = "%Sens@Ref",
                                Description = "Sensitivity @ ref. condition",
                                Units = "V/(m/s²)",
                                Value = sensitivity.ToString(),
                                Datatype = "double",
                                Bits = 16,
                                DataRange = "ConRelRes (5E-7 to 172, ±0.015%)"
                            }
                            );

                        len_for_transType += 16;

                        // The high-pass field sits directly below the 16 sensitivity bits.
                        temp_inner = temp_inner - 8;

                        int TF_HP_S_temp = Convert.ToInt32(binaryStr.Substring(temp_inner, 8), 2);

                        // Computes 0.005 × 1.06^n Hz; n = 10 gives about 0.00895 Hz.
                        double TF_HP_S = ToConRelRes(0.005, 0.03, TF_HP_S_temp);

                        select_transducerType.InnerSelect.Properties.Add(new Property()
                        {
                            Name = "%TF_HP_S",
                            Description = "High pass cut-off freq. (F hp)",
                            Units = "Hz",
                            Value = TF_HP_S.ToString(),
                            Datatype = "double",
                            Bits = 8,
                            DataRange = "ConRelRes (0.005 to 13k, ±3%)"
                        });
                        len_for_transType += 8;

                    }



                    /*线性加速度传感器*/
                    break;
                // No bits are read for force transducers, so the direction field starts directly
                // below the transducer-type bit.
                case EnumAccelerationOrForce.Force:
                    /*线性力传感器*/
                    break;
            }


            // Direction sits below whatever the branch consumed. With 256 characters temp is 173,
            // so temp_offset is 171 for force and 173 − 25 − 2 = 146 for acceleration with
            // extended functionality 0.
            int temp_offset = temp - len_for_transType - 2;

            int _direction_temp = Convert.ToInt32(binaryStr.Substring(temp_offset, 2), 2);
            // A raw value of 3 has no DirectionEnum member and is stored as "3".
            DirectionEnum _direction_Value = (DirectionEnum)_direction_temp;

            template.Properties.Add(new Property()
            {
                Name = "%Direction",
                Description = "Sensitivity direction (x, y, z)",
                Units = "-",
                Value = _direction_Value.ToString(),
                Datatype = "enum",
                Bits = 2,
                DataRange = "Enumeration: x⏐ y ⏐ z"
            });

            temp_offset = temp_offset - 6;
            int weight_temp = Convert.ToInt32(binaryStr.Substring(temp_offset, 6), 2);

            // Computes 0.1 × 1.2^n: n = 0 gives 0.1 and n = 1 gives 0.12.
            double weight_value = ToConRelRes(0.1, 0.1, weight_temp);

            template.Properties.Add(new Property()
            {
                Name = "%Weight",
                Description = "Transducer weight",
                Units = "-",
                Value = weight_value.ToString(),
                Datatype = "double",
                Bits = 6,
                DataRange = "ConRelRes (0.1 to 8114, ±10%)"
            });

            // This and the next two properties are constants with Bits = 0: they are added to
            // every template-25 result and read nothing, so the offset does not move.
            template.Properties.Add(new Property()
            {
                Name = "%ElecSigType",
                Description = "Transducer elect. signal type",
                Units = "-",
                Value = "0",
                Datatype = "double",
                Bits = 0,
                DataRange = "Assign = 0, “Voltage Sensor”"
            });

            template.Properties.Add(new Property()
            {
                Name = "%MapMeth",
                Description = "Mapping Method",
                Units = "-",
                Value = "0",
                Datatype = "double",
                Bits = 0,
                DataRange = "Assign = 0, “Linear”"
            });

            template.Properties.Add(new Property()
            {
                Name = "%ACDCCoupling",
                Description = "AC or DC coupling",
                Units = "-",
                Value = "1",
                Datatype = "double",
                Bits = 0,
                DataRange = "Assign = 1, “AC”"
            });

            // The sign bit lies directly below the weight field.
            int temp_offset_sign = temp_offset - 1;

            int sign_value = Convert.ToInt32(binaryStr.Substring(temp_offset_sign, 1), 2);

            // The raw 0 or 1 is stored as text, not a SignEnum name as in template 27.
            template.Properties.Add(new Property()
            {
                Name = "%Sign",
                Description = "Polarity (sign)",
                Units = "-",
                Value = sign_value.ToString(),
                Datatype = "double",
                Bits = 1,
                DataRange = "Enumeration: positive ⏐ negative"
            });


            int temp_offset_transfer_spec = temp_offset_sign - 1;
            int transfer_spec = Convert.ToInt32(binaryStr.Substring(temp_offset_transfer_spec, 1), 2);
            template.Selects.Add(new Select()
            {
                Description = "Transfer Function",
                Case = transfer_spec,
                Casedescription = "None",
                Bits = 1
            });

            // When the transfer-function bit is set, 38 bits are skipped without being decoded;
            // they only move the later offsets, and this bit's Select gets no Properties.
            int len_for_transFunc = 0;

            if (transfer_spec != 0)
            {
                len_for_transFunc = 32 + 6;
            }

            // The reference frequency lies below the transfer-function bit and any skipped block.
            int offset_inner = temp_offset_transfer_spec - len_for_transFunc - 8;

            int Reffreq_temp = Convert.ToInt32(binaryStr.Substring(offset_inner, 8), 2);

            // Computes 0.35 × 1.035^n Hz: n = 0 gives 0.35 and n = 20 gives about 0.696 Hz.
            double Reffreq = ToConRelRes(0.35, 0.0175, Reffreq_temp);

            template.Properties.Add(new Property()
            {
                Name = "%Reffreq",
                Description = "Reference frequency",
                Units = "Hz",
                Value = Reffreq.ToString(),
                Datatype = "double",
                Bits = 8,
                DataRange = "ConRelRes (0.35 to 2.18k, ±1.75%)"
            });

            offset_inner = offset_inner - 5;
            int RefTemp_temp = Convert.ToInt32(binaryStr.Substring(offset_inner, 5), 2);
            // Reference temperature = 15 + 0.5 × n, so n = 0 gives 15 °C and n = 30 gives 30 °C.
            // The value 31 gives 30.5.
            double RefTemp_value = ToConRes(15, 0.5, RefTemp_temp);

            template.Properties.Add(new Property()
            {
                Name = "%RefTemp",
                Description = "Reference temperature (T ref)",
                Units = "°C",
                Value = RefTemp_value.ToString(),
                Datatype = "double",
                Bits = 5,
                DataRange = "ConRes (15 to 30, step 0,5)"
            });

            offset_inner = offset_inner - 16;//时间
            // The 16-bit day count is added to ToDateTime's fixed base, so n = 0 gives the base
            // date itself; ToString formats it with the current culture.
            var time_value = ToDateTime(Convert.ToInt32(binaryStr.Substring(offset_inner, 16), 2));

            template.Properties.Add(new Property()
            {
                Name = "%CalDate",
                Description = "Calibration date",
                Units = "-",
                Value = time_value.ToString(),
                Datatype = "DateTime",
                Bits = 16,
                DataRange = "DATE"
            });

            offset_inner = offset_inner - 15;//CHR5
            // The 15 bits hold three 5-bit CHR5 codes, decoded left to right into three
            // characters.
            string chr5 = ToChr5(binaryStr.Substring(offset_inner, 15));

            template.Properties.Add(new Property()
            {
                Name = "%CalInitials",
                Description = "Calibration initials",
                Units = "-",
                Value = chr5,
                Datatype = "string",
                Bits = 15,
                DataRange = "CHR5"
            });

            offset_inner = offset_inner - 12;
            // Raw unsigned day count in the range 0–4095, stored without scaling.
            uint calPeriod_value = Convert.ToUInt32(binaryStr.Substring(offset_inner, 12), 2);
            template.Properties.Add(new Property()
            {
                Name = "%CalPeriod",
                Description = "Calibration period",
                Units = "days",
                Value = calPeriod_value.ToString(),
                Datatype = "uint",
                Bits = 12,
                DataRange = "UNINT"
            });

            offset_inner = offset_inner - 11;
            // Raw 11-bit identifier in the range 0–2047.
            uint measLocId_value = Convert.ToUInt32(binaryStr.Substring(offset_inner, 11), 2);
            template.Properties.Add(new Property()
            {
                Name = "%MeasID",
                Description = "Measurement location ID",
                Units = "-",
                Value = measLocId_value.ToString(),
                Datatype = "uint",
                Bits = 11,
                DataRange = "UNINT"
            });

        }

        /// <summary>
        /// Decodes template 27 from the same start position as template 25, but the first bit here
        /// is extended functionality. Three optional blocks follow in order (extended
        /// functionality, system test, transfer function), each tracked by its own length so the
        /// reference frequency, sign and calibration fields below them are found.
        /// </summary>
        private static void ResolverTemplateIDFor27(Template template, string binaryStr)
        {
            // Same start as template 25: 8 skipped bits, 64 basic bits, 10 selector and ID bits,
            // then a 1-bit field.
            int temp = binaryStr.Length - 8 - 64 - 10 - 1;

            int ext_func = Convert.ToInt32(binaryStr.Substring(temp, 1), 2);

            Select select_ext_func = new Select()
            {
                Description = "Extended Functionality",
                Case = ext_func,
                Casedescription = "None",
                Bits = 1
            };
            template.Selects.Add(select_ext_func);

            // 16 bits when extended functionality is 0, 35 (2 + 1 + 16 + 16) when it is 1. A
            // single bit can only be 0 or 1, so the switch covers every case.
            int len_for_extFunc = 0;

            switch (ext_func)
            {
                case 0:
                    int temp_inner = temp - 16;
                    int sensibility_1_temp = Convert.ToInt32(binaryStr.Substring(temp_inner, 16), 2);
                    // Sensitivity = 1E-5 × 1.0002^n, so n = 65534 gives about 4.916 V/Pa.
                    double sensibility_1 = ToConRelRes(0.000_01, 0.000_1, sensibility_1_temp);
                    select_ext_func.Properties = new List<Property>();
                    select_ext_func.Properties.Add(
                        new Property()
                        {
                            Name = "%Sens@Ref",
                            Description = "Sensitivity @ ref condition",
                            Units = "V/Pa",
                            Value = sensibility_1.ToString(),
                            Datatype = "double",
                            Bits = 16,
                            DataRange = "ConRelRes (10E-6 to 4.916, ±0.01%)"
                        });
                    len_for_extFunc += 16;
                    break;
                case 1:
                    int temp_inner_1 = temp - 2;
                    // Raw 2-bit value 0–3, stored as a number.
                    uint defaultFR = Convert.ToUInt32(binaryStr.Substring(temp_inner_1, 2), 2);
                    select_ext_func.Properties = new List<Property>();
                    select_ext_func.Properties.Add(
                        new Property()
                        {
                            Name = "%DefaultFR",
                            Description = "Default Sensitivity",
                            Units = "",
                            Value = defaultFR.ToString(),
                            Datatype = "UNINT",
                            Bits = 2,
                            DataRange = "UNINT (00: no, 1:low, 2: high)"
                        });
                    len_for_extFunc += 2;

                    int temp_inner_2 = temp_inner_1 - 1;
                    uint passive = Convert.ToUInt32(binaryStr.Substring(temp_inner_2, 1), 2);
                    select_ext_func.Properties.Add(
                        new Property()
                        {
                            Name = "%Passive",
                            Description = "Supports multiplexer mode",
                            Units = "",
                            Value = passive.ToString(),
                            Datatype = "UNINT",
                            Bits = 1,
                            DataRange = ""
                        });
                    len_for_extFunc += 1;

                    int temp_inner_3 = temp_inner_2 - 16;
                    int sensibility_2_temp = Convert.ToInt32(binaryStr.Substring(temp_inner_3, 16), 2);
                    // Same scaling as the single sensitivity in case 0; this and the next value
                    // are read consecutively below the passive bit.
                    double sensibility_2 = ToConRelRes(0.000_01, 0.000_1, sensibility_2_temp);
                    select_ext_func.Properties.Add(
                        new Property()
                        {
                            Name = "%Sens@Ref[“01”]",
                            Description = "Low Sensitivity @ ref. cond.",
                            Units = "V/Pa",
                            Value = sensibility_2.ToString(),
                            Datatype = "double",
                            Bits = 16,
                            DataRange = "ConRelRes (10E-6 to 4.916, ±0.01%)"
                        });
                    len_for_extFunc += 16;

                    int temp_inner_4 = temp_inner_3 - 16;
                    int sensibility_3_temp = Convert.ToInt32(binaryStr.Substring(temp_inner_4, 16), 2);
                    double sensibility_3 = ToConRelRes(0.000_01, 0.000_1, sensibility_3_temp);
                    select_ext_func.Properties.Add(
                        new Property()
                        {
                            Name = "%Sens@Ref[“10”]",
                            Description = "High Sensitivity @ ref. cond.",
                            Units = "V/Pa",
                            Value = sensibility_3.ToString(),
                            Datatype = "double",
                            Bits = 16,
                            DataRange = "ConRelRes (10E-6 to 4.916, ±0.01%)"
                        });
                    len_for_extFunc += 16;
                    break;
            }



            // With 256 characters temp is 173, so the reference frequency is read at 149 in case 0
            // and at 130 in case 1.
            int offset = temp - len_for_extFunc - 8;
            int Reffreq_temp = Convert.ToInt32(binaryStr.Substring(offset, 8), 2);

            double Reffreq = ToConRelRes(0.35, 0.0175, Reffreq_temp);

            template.Properties.Add(new Property()
            {
                Name = "%Reffreq",
                Description = "Reference frequency",
                Units = "Hz",
                Value = Reffreq.ToString(),
                Datatype = "double",
                Bits = 8,
                DataRange = "ConRelRes (0.35 to 2.18k, ±1.75%)"
            });

            int Refpol_offset = offset - 2;
            // A raw value of 3 has no member and is stored as "3".
            RefpolEnum refpolEnum = (RefpolEnum)Convert.ToInt32(binaryStr.Substring(Refpol_offset, 2), 2);
            template.Properties.Add(new Property()
            {
                Name = "%Refpol",
                Description = "Polarization voltage",
                Units = "-",
                Value = refpolEnum.ToString(),
                Datatype = "enum",
                Bits = 2,
                DataRange = "Enum: Pre-polarized; 28; 200 V"
            });


            int offset_inner = Refpol_offset - 1;
            int sys_test_avail = Convert.ToInt32(binaryStr.Substring(offset_inner, 1), 2);

            Select select_sys_test_avail = new Select()
            {
                Description = "System test available",
                Case = sys_test_avail,
                Casedescription = "None",
                Bits = 1
            };
            template.Selects.Add(select_sys_test_avail);

            // 22 bits (10 + 2 + 2 + 8) when system test is available, otherwise 0.
            int len_for_sysTest = 0;

            if (sys_test_avail == 1)
            {
                int offsetInner_1 = offset_inner - 10;
                int testGain = Convert.ToInt32(binaryStr.Substring(offsetInner_1, 10), 2);
                // ConRes with a negative step gives −0.1 × n dB: n = 5 gives −0.5 and n = 1022
                // gives −102.2.
                double testGainValue = ToConRes(0, -0.1, testGain);
                select_sys_test_avail.Properties = new List<Property>();
                select_sys_test_avail.Properties.Add(
                    new Property()
                    {
                        Name = "%TestGain",
                        Description = "Test gain",
                        Units = "dB",
                        Value = testGainValue.ToString(),
                        Datatype = "double",
                        Bits = 10,
                        DataRange = "ConRes (0 to –102.2, step 0.1)"
                    });
                len_for_sysTest += 10;

                int offsetInner_2 = offsetInner_1 - 2;
                MicType micType = (MicType)Convert.ToInt32(binaryStr.Substring(offsetInner_2, 2), 2);
                select_sys_test_avail.Properties.Add(
                    new Property()
                    {
                        Name = "%MicType",
                        Description = "Microphone Type",
                        Units = "-",
                        Value = micType.ToString(),
                        Datatype = "enum",
                        Bits = 2,
                        DataRange = "Enum: Free | Press | Random | Other"
                    });
                len_for_sysTest += 2;

                int offsetInner_3 = offsetInner_2 - 2;
                MicSize micSize = (MicSize)Convert.ToInt32(binaryStr.Substring(offsetInner_3, 2), 2);
                select_sys_test_avail.Properties.Add(
                    new Property()
                    {
                        Name = "%Size",
                        Description = "Microphone Size",
                        Units = "-",
                        Value = micSize.ToString(),
                        Datatype = "enum",
                        Bits = 2,
                        DataRange = "Enum: 1\" | 1 / 2\" | 1/4\" | 1 / 8\""
                    });
                len_for_sysTest += 2;

                int offsetInner_4 = offsetInner_3 - 8;
                int equi_vol = Convert.ToInt32(binaryStr.Substring(offsetInner_4, 8), 2);
                // Computes 1E-9 × n cubic metres; n = 254 gives 2.54E-7.
                double equi_VolValue = ToConRes(0, 0.000_000_001, equi_vol);
                select_sys_test_avail.Properties.Add(
                    new Property()
                    {
                        Name = "%Equi_Vol",
                        Description = "Equiv microphone volume",
                        Units = "m3",
                        Value = equi_VolValue.ToString(),
                        Datatype = "double",
                        Bits = 8,
                        DataRange = "ConRes (0 to 254E-9, step 1E-9)"
                    });

                len_for_sysTest += 8;
            }

            // The transfer-function bit sits below the system-test bit and its optional 22 bits.
            int offset_tsn = offset_inner - len_for_sysTest - 1;

            int TransferFuncSpec = Convert.ToInt32(binaryStr.Substring(offset_tsn, 1), 2);

            Select select_trans_func_spec = new Select()
            {
                Description = "Transfer Function Specified",
                Case = TransferFuncSpec,
                Casedescription = "None",
                Bits = 1
            };

            template.Selects.Add(select_trans_func_spec);

            // 60 bits in total when set: 1 + 7 + 8 + 7 + 8 + 8 + 8 + 6 + 7.
            int len_for_transFunc = 0;
            if (TransferFuncSpec == 1)
            {
                int offsetInner_1 = offset_tsn - 1;
                RespType respType = (RespType)Convert.ToInt32(binaryStr.Substring(offsetInner_1, 1), 2);
                select_trans_func_spec.Properties = new List<Property>();
                select_trans_func_spec.Properties.Add(new Property()
                {
                    Name = "%Resp_Type",
                    Description = "Actuator / Corrected response",
                    Units = "-",
                    Value = respType.ToString(),
                    Datatype = "enum",
                    Bits = 1,
                    DataRange = "Enum: Actuator; Corrected"
                });
                len_for_transFunc += 1;

                int offsetInner_2 = offsetInner_1 - 7;
                int TF_HP_S_temp_1 = Convert.ToInt32(binaryStr.Substring(offsetInner_2, 7), 2);
                // Computes 0.005 × 1.1^n Hz; n = 0 gives 0.005.
                double TF_HP_S_1 = ToConRelRes(0.005, 0.05, TF_HP_S_temp_1);
                // This and the next entry share the name %TF_HP_S, as do the two %TF_KPr and the
                // two %TF_KPq entries, so a lookup by Name finds only the first of each pair.
                select_trans_func_spec.Properties.Add(new Property
                {
                    Name = "%TF_HP_S",
                    Description = "Lowest High pass cut-off freq",
                    Units = "Hz",
                    Value = TF_HP_S_1.ToString(),
                    Datatype = "double",
                    Bits = 7,
                    DataRange = "ConRelRes (0.005 to 821, ±5%)"
                });
                len_for_transFunc += 7;

                int offsetInner_3 = offsetInner_2 - 8;
                int TF_HP_S_temp_2 = Convert.ToInt32(binaryStr.Substring(offsetInner_3, 8), 2);
                // Computes 0.05 × 1.02^n Hz.
                double TF_HP_S_2 = ToConRelRes(0.05, 0.01, TF_HP_S_temp_2);
                select_trans_func_spec.Properties.Add(new Property
                {
                    Name = "%TF_HP_S",
                    Description = "High pass cut-off frequency",
                    Units = "Hz",
                    Value = TF_HP_S_2.ToString(),
                    Datatype = "double",
                    Bits = 8,
                    DataRange = "ConRelRes(0.05 to 7.6, ±1 %)"
                });
                len_for_transFunc += 8;

                int offsetInner_4 = offsetInner_3 - 7;
                int TF_SP_temp = Convert.ToInt32(binaryStr.Substring(offsetInner_4, 7), 2);
                // Computes 5 × 1.04^n Hz.
                double TF_SP = ToConRelRes(5, 0.02, TF_SP_temp);
                select_trans_func_spec.Properties.Add(new Property
                {
                    Name = "%TF_SP",
                    Description = "F low lift (Low pass cut-off)",
                    Units = "Hz",
                    Value = TF_SP.ToString(),
                    Datatype = "double",
                    Bits = 7,
                    DataRange = "ConRelRes (5 to 700, ±2%)"
                });
                len_for_transFunc += 7;

                int offsetInner_5 = offsetInner_4 - 8;
                int TF_SZm_temp = Convert.ToInt32(binaryStr.Substring(offsetInner_5, 8), 2);
                // Computes 1 × 1.003^n.
                double TF_SZm = ToConRelRes(1, 0.001_5, TF_SZm_temp);
                select_trans_func_spec.Properties.Add(new Property()
                {
                    Name = "%TF_SZm",
                    Description = "F high /F low lift",
                    Units = "Hz",
                    Value = TF_SZm.ToString(),
                    Datatype = "double",
                    Bits = 8,
                    DataRange = "ConRelRes (1 to 2.1, ±0.15%)"
                });
                len_for_transFunc += 8;

                int offsetInner_6 = offsetInner_5 - 8;
                int TF_KPr_temp = Convert.ToInt32(binaryStr.Substring(offsetInner_6, 8), 2);
                // Computes 2000 × 1.02^n Hz.
                double TF_KPr = ToConRelRes(2000, 0.01, TF_KPr_temp);
                select_trans_func_spec.Properties.Add(new Property
                {
                    Name = "%TF_KPr",
                    Description = "Resonance frequency (F res)",
                    Units = "Hz",
                    Value = TF_KPr.ToString(),
                    Datatype = "double",
                    Bits = 8,
                    DataRange = "ConRelRes (2k to 306k, ±1%)"
                });
                len_for_transFunc += 8;

                int offsetInner_7 = offsetInner_6 - 8;
                int TF_KPq_temp = Convert.ToInt32(binaryStr.Substring(offsetInner_7, 8), 2);
                // Computes 0.2 × 1.02^n.
                double TF_KPq = ToConRelRes(0.2, 0.01, TF_KPq_temp);
                select_trans_func_spec.Properties.Add(new Property
                {
                    Name = "%TF_KPq",
                    Description = "Quality factor at F res",
                    Units = "-",
                    Value = TF_KPq.ToString(),
                    Datatype = "double",
                    Bits = 8,
                    DataRange = "ConRelRes (0.2 to 31, ±1%)"
                });
                len_for_transFunc += 8;

                int offsetInner_8 = offsetInner_7 - 6;
                int TF_KPr2_temp = Convert.ToInt32(binaryStr.Substring(offsetInner_8, 6), 2);
                // Computes 10000 × 1.06^n Hz; n = 0 gives 10000.
                double TF_KPr2 = ToConRelRes(10_000, 0.03, TF_KPr2_temp);
                select_trans_func_spec.Properties.Add(new Property
                {
                    Name = "%TF_KPr",
                    Description = "2nd resonance freq (F res)",
                    Units = "Hz",
                    Value = TF_KPr2.ToString(),
                    Datatype = "double",
                    Bits = 6,
                    DataRange = "ConRelRes (10k to 371k, ±3%)"
                });
                len_for_transFunc += 6;

                int offsetInner_9 = offsetInner_8 - 7;
                int TF_KPq2_temp = Convert.ToInt32(binaryStr.Substring(offsetInner_9, 7), 2);
                // Computes 0.2 × 1.06^n.
                double TF_KPq2 = ToConRelRes(0.2, 0.03, TF_KPq2_temp);
                select_trans_func_spec.Properties.Add(new Property
                {
                    Name = "%TF_KPq",
                    Description = "Quality factor at 2nd F res",
                    Units = "-",
                    Value = TF_KPq2.ToString(),
                    Datatype = "double",
                    Bits = 7,
                    DataRange = "ConRelRes (0.2 to 309, ±3%)"
                });
                len_for_transFunc += 7;
            }

            // The sign bit lies below the transfer-function bit and its optional 60 bits.
            int offset_inner1 = offset_tsn - len_for_transFunc - 1;

            // SignEnum has members for both values of a single bit, so a name is always stored.
            SignEnum signEnum = (SignEnum)Convert.ToInt32(binaryStr.Substring(offset_inner1, 1), 2);
            template.Properties.Add(new Property
            {
                Name = "%Sign",
                Description = "Polarity (sign)",
                Units = "-",
                Value = signEnum.ToString(),
                Datatype = "enum",
                Bits = 1,
                DataRange = "Enumeration: positive ⏐ negative"
            });

            int offset_1 = offset_inner1 - 16;
            // Same DATE decoding as template 25: a 16-bit day count from ToDateTime's base.
            DateTime time = ToDateTime(Convert.ToInt32(binaryStr.Substring(offset_1, 16), 2));
            template.Properties.Add(new Property()
            {
                Name = "%CalDate",
                Description = "Calibration date",
                Units = "-",
                Value = time.ToString(),
                Datatype = "DateTime",
                Bits = 16,
                DataRange = "DATE"
            });

            // The calibration fields that follow (initials, period, measurement ID) use the same
            // 15, 12 and 11 bit widths and order as template 25.
            int offset_2 = offset_1 - 15;
            string chr5 = ToChr5(binaryStr.Substring(offset_2, 15));
            template.Properties.Add(new Property()
            {
                Name = "%CalInitials",
                Description = "Calibration initials",
                Units = "-",
                Value = chr5,
                Datatype = "string",
                Bits = 15,
                DataRange = "CHR5"
            });

            int offset_3 = offset_2 - 12;
            uint calPeriod = Convert.ToUInt32(binaryStr.Substring(offset_3, 12), 2);
            template.Properties.Add(new Property()
            {
                Name = "%CalPeriod",
                Description = "Calibration period",
                Units = "days",
                Value = calPeriod.ToString(),
                Datatype = "uint",
                Bits = 12,
                DataRange = "UNINT"
            });

            int offset_4 = offset_3 - 11;
            uint measId = Convert.ToUInt32(binaryStr.Substring(offset_4, 11), 2);
            template.Properties.Add(new Property()
            {
                Name = "%MeasID",
                Description = "Measurement location ID",
                Units = "-",
                Value = measId.ToString(),
                Datatype = "uint",
                Bits = 11,
                DataRange = "UNINT"
            });
        }

        /// <summary>
        /// Linear scale, start + step × n. For example ToConRes(15, 0.5, 4) = 17; a negative step
        /// gives values that fall as n rises.
        /// </summary>
        public static double ToConRes(double start_value, double tolerance, int TEDSIntValue)
        {
            return start_value + tolerance * TEDSIntValue;
        }

        /// <summary>
        /// Geometric scale in which each step multiplies by (1 + 2 × tolerance). For example
        /// ToConRelRes(0.35, 0.0175, 2) = 0.35 × 1.035² ≈ 0.3749; n = 0 always returns start_value.
        /// </summary>
        public static double ToConRelRes(double start_value, double tolerance, int TEDSIntValue)
        {
            return start_value * Math.Pow(1 + 2 * tolerance, TEDSIntValue);
        }

        /// <summary>
        /// Adds a day count to a fixed base date; the 16-bit callers pass 0–65535, which stays
        /// within DateTime's range.
        /// </summary>
        public static DateTime ToDateTime(int TEDSIntValue)
        {
            return new DateTime(1998, 1, 1).AddDays(TEDSIntValue);
        }

        /// <summary>
        /// Splits the bits into 5-bit groups left to right and maps each through Chr5Values, so
        /// "0000100010" gives "AB". An empty string returns empty, and a length that is not a
        /// multiple of 5 makes the last Substring throw.
        /// </summary>
        public static string ToChr5(string bitString)
        {
            string chr5 = "";
            for (int i = 0; i < bitString.Length; i += 5)
            {
                var index = Convert.ToInt32(bitString.Substring(i, 5), 2);
                chr5 += Chr5Values[index];
            }

            return chr5;
        }
    }

    /// <summary>
    /// Values read by ResolverBasicTEDS; VersionLetter is one CHR5 character and the numbers are
    /// unscaled raw fields.
    /// </summary>
    public class BasicTeds
    {
        public int ManufacturerID { get; set; }

        public int ModelNumber { get; set; }

        public string VersionLetter { get; set; }

        public int VersionNumber { get; set; }
        public int SerialNumber { get; set; }
    }

    /// <summary>
    /// Selector and TemplateID are always set by ResolverTemplateTEDS. Both lists are created here
    /// so the decoders can Add without null checks.
    /// </summary>
    public class Template
    {
        public int Selector { get; set; }

        public int TemplateID { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// One entry per branching bit, in the order the decoder reads them.
        /// </summary>
        public List<Select> Selects { get; set; } = new List<Select>();

        /// <summary>
        /// Fields that are always present for the template, including constants with Bits = 0.
        /// </summary>
        public List<Property> Properties { get; set; } = new List<Property>();
    }

    /// <summary>
    /// One decoded field. Value is display text, Bits is the width read from the string (0 for
    /// constants), and Datatype and DataRange are descriptive text only, not used for parsing.
    /// </summary>
    public class Property
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 详细介绍
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 长度
        /// </summary>
        public int Bits { get; set; }

        public string Units { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// 数据类型
        /// </summary>
        public string Datatype { get; set; }

        public string DataRange { get; set; }
    }

    /// <summary>
    /// A branching bit: Case holds the raw bit, Properties stays null until a branch adds entries,
    /// so readers must null-check it as ResolverTEDSData does. InnerSelect nests a second bit, used
    /// only for template-25 acceleration.
    /// </summary>
    public class Select
    {
        public string Description { get; set; }

        public int Case { get; set; }

        public string Casedescription { get; set; }

        /// <summary>
        /// The default of 1 matches the width of every Select created in TEDSDriver.
        /// </summary>
        public int Bits { get; set; } = 1;

        public Select InnerSelect { get; set; }

        public List<Property> Properties { get; set; }
    }

    public class Manufacturer
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string Adderss { get; set; }

        public string Registry { get; set; }
    }
}
