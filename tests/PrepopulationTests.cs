/*
 * Runs ELNETOR's prepopulation of a data-entry document from a protocol and patient details, with
 * the shipped config or temporary replacements, and checks the value each question gets. Run calls
 * ProcessPatientInformation and parses its output, and Value reads one question's value attribute
 * from it. The string helpers build protocols, filtered Diagnosis questions and patient documents,
 * so each test can pin down one rule: composite formats, filter groups and comparisons, table
 * sorting and cutting, and how date and input errors are reported.
 */
using System;
using System.IO;
using System.Xml;
using ELNETOR;
using LORVARA.Gateway.InterfaceTypes;
using Xunit;

namespace LORVARA.Tests
{
    public class PrepopulationTests
    {
        static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Start of the demographics XPaths written into temporary prepopulation configs; a
        /// property such as Surname or Address/tpi:Line1 is appended.
        /// </summary>
        const string Demographics = "/tpi:PatientDetailsDocument/tpi:PatientDemographics/tpi:";

        /// <summary>
        /// Config paths left null default to the shipped files; an empty output string leaves
        /// dataEntry as an empty document, so Value then gives null for every id.
        /// </summary>
        static Acknowledge Run(string protocol, string patient, out XmlDocument dataEntry,
            string prepopulation = null, string filter = null, string applicationName = "Example")
        {
            string xml;
            Acknowledge ack = new WebAppServices().ProcessPatientInformation(protocol, patient, applicationName,
                prepopulation ?? Path.Combine(Dir, "config", "prepopulation.xml"),
                filter ?? Path.Combine(Dir, "config", "filter.xslt"), out xml);
            dataEntry = new XmlDocument();
            if (xml.Length > 0)
            {
                dataEntry.LoadXml(xml);
            }
            return ack;
        }

        static string Value(XmlDocument dataEntry, string id)
        {
            // Null when there is no prtobjct with that id or it has no value attribute, which lets
            // tests tell an unfilled question from an empty value.
            XmlNode value = dataEntry.SelectSingleNode("/prtobjcts/prtobjct[@id='" + id + "']/@value");
            return value == null ? null : value.Value;
        }

        static string Sample(string name)
        {
            return File.ReadAllText(Path.Combine(Dir, "samples", name));
        }

        static string TempFile(string name, string content)
        {
            // A new directory for each file keeps the given file name while none of the files that
            // sit beside the shipped config are present.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name), content);
            return Path.Combine(dir, name);
        }

        static string Protocol(string questions)
        {
            return "<protocol>" + questions + "</protocol>";
        }

        /// <summary>
        /// The count text goes inside the filters tag as is, so a caller must supply its leading
        /// space, the attribute name and quotes.
        /// </summary>
        static string Filtered(string id, string type, string property, string filtergroups, string count = "")
        {
            return "<question id='" + id + "' type='" + type + "' object='Diagnosis' property='" + property + "'>"
                + "<filters type='Generic'" + count + ">" + filtergroups + "</filters></question>";
        }

        static string Diagnoses(string records)
        {
            // The namespace is declared as the default on the root, so the unprefixed records take
            // it too.
            return "<PatientDetailsDocument xmlns='http://www.show.scot.nhs.uk/isd/ThirdPartyInterface' SchemaVersion='1.0'><Diagnoses>"
                + records + "</Diagnoses></PatientDetailsDocument>";
        }

        [Fact]
        public void SampleIsPrepopulatedWithEveryQuestionType()
        {
            XmlDocument dataEntry;
            Acknowledge ack = Run(Sample("protocol.xml"), Sample("patient.xml"), out dataEntry);

            Assert.Equal(0, ack.Code);
            Assert.Equal("Smith", Value(dataEntry, "surname"));
            // The date question comes out as day, short month name and year, not in the ISO form
            // used in the patient details.
            Assert.Equal("7-Mar-1950", Value(dataEntry, "dob"));
            Assert.Equal("12 High Street, Leith, EH6 1AA", Value(dataEntry, "address"));
            Assert.Equal("F", Value(dataEntry, "sex"));
            Assert.Equal("WB", Value(dataEntry, "ethnicity"));
            // The smoking records are out of date order: 2015 never, 2020 current, 2018 ex.
            Assert.Equal("current", Value(dataEntry, "smoking"));
            Assert.Equal("true", Value(dataEntry, "diabetic"));
            Assert.Equal("Asthma", Value(dataEntry, "asthma"));
            XmlNodeList rows = dataEntry.SelectNodes("//prtobjct[@id='diagnoses']/row");
            Assert.Equal(2, rows.Count);
            Assert.Equal("5-Nov-2019", rows[0].SelectSingleNode("column[@id='when']/@value").Value);
            Assert.Equal("Essential hypertension", rows[1].SelectSingleNode("column[@id='what']/@value").Value);
        }

        [Fact]
        public void CompositeWithoutFormatDoesNotReuseTheEarlierQuestionsFormat()
        {
            // The first question has a format and separator; the second has neither, so its value
            // must not be built from the first question's format.
            string prepopulation = TempFile("prepopulation.xml", "<questions>"
                + "<question object='Demographics' property='Address' format='[1][2][3]' separator=' '>"
                + "<xpath id='1'>" + Demographics + "Address/tpi:Line1</xpath><xpath id='2'>" + Demographics + "Address/tpi:Town</xpath>"
                + "<xpath id='3'>" + Demographics + "Address/tpi:Postcode</xpath></question>"
                + "<question object='Demographics' property='NameAndSex'>"
                + "<xpath id='1'>" + Demographics + "Surname</xpath><xpath id='2'>" + Demographics + "Sex</xpath></question>"
                + "</questions>");
            XmlDocument dataEntry;
            Acknowledge ack = Run(Protocol("<question id='address' type='text' object='Demographics' property='Address'/>"
                + "<question id='namesex' type='text' object='Demographics' property='NameAndSex'/>"),
                Sample("patient.xml"), out dataEntry, prepopulation);

            Assert.Equal(0, ack.Code);
            // Three parts joined by the single-space separator in the order of the format's ids.
            Assert.Equal("12 High Street Leith EH6 1AA", Value(dataEntry, "address"));
            // Null rather than empty: the output has no value at all for this question.
            Assert.Null(Value(dataEntry, "namesex"));
        }

        [Fact]
        public void CompositeLeavesOutARowWithAnEmptyXpath()
        {
            string prepopulation = TempFile("prepopulation.xml", "<questions>"
                + "<question object='Demographics' property='Address' format='[1][2][3]' separator=', '>"
                + "<xpath id='1'>" + Demographics + "Address/tpi:Line1</xpath><xpath id='2'></xpath>"
                + "<xpath id='3'>" + Demographics + "Address/tpi:Postcode</xpath></question>"
                + "</questions>");
            XmlDocument dataEntry;
            Acknowledge ack = Run(Protocol("<question id='address' type='text' object='Demographics' property='Address'/>"),
                Sample("patient.xml"), out dataEntry, prepopulation);

            Assert.Equal(0, ack.Code);
            // The empty second xpath drops its part and its separator: with a comma separator the
            // first and third parts are joined once, with no doubled comma.
            Assert.Equal("12 High Street, EH6 1AA", Value(dataEntry, "address"));
        }

        [Fact]
        public void EachFilteredQuestionIsFilteredWithItsOwnTemplatesOnly()
        {
            XmlDocument dataEntry;
            // Three questions share the Diagnosis object but each has its own filter group; the
            // results show none is filtered by another's templates.
            Acknowledge ack = Run(Protocol(
                Filtered("diabetic", "check", "Code", "<filtergroup><filter property='Code' comparison='pattern' value='^C10'/></filtergroup>")
                + Filtered("copd", "check", "Code", "<filtergroup><filter property='Code' comparison='pattern' value='^H3[12]'/></filtergroup>")
                + Filtered("asthma", "text", "Description", "<filtergroup><filter property='Code' comparison='pattern' value='^H33'/></filtergroup>")),
                Sample("patient.xml"), out dataEntry);

            Assert.Equal(0, ack.Code);
            Assert.Equal("true", Value(dataEntry, "diabetic"));
            // A check question with no matching record gets an empty value, where a match gives
            // true; a text question takes the matched Description.
            Assert.Equal("", Value(dataEntry, "copd"));
            Assert.Equal("Asthma", Value(dataEntry, "asthma"));
        }

        [Theory]
        [InlineData("Value", "equals", "5", "true")]
        [InlineData("Value", "notequals", "5", "")]
        [InlineData("Value", "lessthan", "6", "true")]
        [InlineData("Value", "atleast", "6", "")]
        [InlineData("Value", "morethan", "5", "")]
        [InlineData("Value", "atmost", "5", "true")]
        [InlineData("RecordedDate", "days", "30", "true")]
        [InlineData("RecordedDate", "days", "5", "")]
        [InlineData("Code", "pattern", "^44P", "true")]
        [InlineData("Code", "notpattern", "^44P", "")]
        public void FilterComparisonsSelectTheRecord(string property, string comparison, string value, string expected)
        {
            // The one record is ten days old with Code 44P.. and Value 5. So equals 5, atmost 5
            // and lessthan 6 match, while notequals 5, atleast 6 and the strict morethan 5 do not;
            // days 30 covers ten days and days 5 does not; pattern ^44P matches and notpattern
            // does not.
            string recorded = DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd");
            XmlDocument dataEntry;
            Acknowledge ack = Run(Protocol(Filtered("q", "check", "Code",
                "<filtergroup><filter property='" + property + "' comparison='" + comparison + "' value='" + value + "'/></filtergroup>")),
                Diagnoses("<Diagnosis><RecordedDate>" + recorded + "</RecordedDate><Code>44P..</Code><Scheme>READ</Scheme><Value>5</Value></Diagnosis>"),
                out dataEntry);

            Assert.Equal(0, ack.Code);
            Assert.Equal(expected, Value(dataEntry, "q"));
        }

        [Fact]
        public void FilterGroupsMatchTheSchemeAndTheirOwnSystemOnly()
        {
            string patient = Sample("patient.xml");
            // An EMIS-scheme group matching any code, a group for the OtherApp system, and a
            // READ-scheme group with pattern ^ZZ.
            string groups = "<filtergroup scheme='EMIS'><filter property='Code' comparison='pattern' value='.'/></filtergroup>"
                + "<filtergroup system='OtherApp'><filter property='Code' comparison='pattern' value='^G20'/></filtergroup>"
                + "<filtergroup scheme='READ'><filter property='Code' comparison='pattern' value='^ZZ'/></filtergroup>";
            XmlDocument dataEntry;

            Run(Protocol(Filtered("q", "check", "Code", groups)), patient, out dataEntry);
            // Under the default application name no group selects a record: the OtherApp group is
            // skipped and the others find nothing in the sample.
            Assert.Equal("", Value(dataEntry, "q"));
            // The name differs from the group's system only in case, yet the group applies and
            // finds a code starting G20.
            Run(Protocol(Filtered("q", "check", "Code", groups)), patient, out dataEntry, applicationName: "OTHERAPP");
            Assert.Equal("true", Value(dataEntry, "q"));
        }

        [Fact]
        public void DateNotInIsoFormStopsWithAConversionError()
        {
            XmlDocument dataEntry;
            // Putting the birth date in slash form makes the date question unreadable.
            Acknowledge ack = Run(Protocol("<question id='dob' type='date' object='Demographics' property='DateOfBirth'/>"),
                Sample("patient.xml").Replace("1950-03-07", "07/03/1950"), out dataEntry);

            // That failure ends the whole run with code 21600 and no value for the question,
            // unlike an unreadable table date.
            Assert.Equal(21600, ack.Code);
            Assert.Null(Value(dataEntry, "dob"));
        }

        [Fact]
        public void UnfilteredTableIsSortedNewestFirstAndCutToCount()
        {
            XmlDocument dataEntry;
            // No filter groups, so every Diagnosis record qualifies; count='1' keeps only the
            // first after sorting newest first, whose description is Asthma.
            Acknowledge ack = Run(Protocol("<question id='t' type='table' object='Diagnosis' property='Diagnoses'>"
                + "<filters type='Generic' count='1'/><column id='what' property='Description' text='Diagnosis'/></question>"),
                Sample("patient.xml"), out dataEntry);

            Assert.Equal(0, ack.Code);
            XmlNodeList rows = dataEntry.SelectNodes("//prtobjct[@id='t']/row/column/@value");
            Assert.Equal(1, rows.Count);
            Assert.Equal("Asthma", rows[0].Value);
        }

        [Fact]
        public void UnreadableTableDateBlanksOnlyItsOwnCell()
        {
            XmlDocument dataEntry;
            Acknowledge ack = Run(Protocol("<question id='t' type='table' object='Diagnosis' property='Diagnoses'>"
                + "<filters type='Generic' count='2'/><column id='when' property='RecordedDate' type='date'/>"
                + "<column id='what' property='Description'/></question>"
                + "<question id='surname' type='text' object='Demographics' property='Surname'/>"),
                Sample("patient.xml").Replace("2016-01-20", "2016-01-20T09:30"), out dataEntry);

            // The run still succeeds: only row 2's date cell is blank, while its description cell
            // and the separate Surname question keep their values.
            Assert.Equal(0, ack.Code);
            XmlNodeList columns = dataEntry.SelectNodes("//prtobjct[@id='t']/row[@id='2']/column/@value");
            Assert.Equal("", columns[0].Value);
            Assert.Equal("Essential hypertension", columns[1].Value);
            Assert.Equal("Smith", Value(dataEntry, "surname"));
        }

        [Fact]
        public void UnreadableInputIsReportedWithItsCode()
        {
            XmlDocument dataEntry;
            Assert.Equal(21019, Run(Sample("protocol.xml"), "not xml", out dataEntry).Code);

            // The shipped filter is copied alone into a new directory; the run fails with code
            // 21000 and a detail naming filtersort.xslt, so the filter loads that file from beside
            // itself.
            string filterWithoutSort = TempFile("filter.xslt", File.ReadAllText(Path.Combine(Dir, "config", "filter.xslt")));
            Acknowledge ack = Run(Sample("protocol.xml"), Sample("patient.xml"), out dataEntry, filter: filterWithoutSort);
            Assert.Equal(21000, ack.Code);
            Assert.Contains("filtersort.xslt", ack.Detail);
        }
    }
}
