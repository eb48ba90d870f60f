using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using LORVARA.Gateway.InterfaceTypes;

namespace ELNETOR.Example
{
    /// <summary>
    /// Does the host page's part of the prepopulation job: creates the class registered as
    /// ELNETOR.WebApplication, hands it a protocol, patient details and the shipped config, and
    /// prints the acknowledgement and the data-entry XML.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ELNETOR.Example.exe PROTOCOL.xml PATIENTDETAILS.xml");
                return 2;
            }
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config");
            IWebApp webApp = (IWebApp)Activator.CreateInstance(TypeFromProgId("ELNETOR.WebApplication"));
            string dataEntryXml;
            Acknowledge ack = webApp.ProcessPatientInformation(File.ReadAllText(args[0]), File.ReadAllText(args[1]), "Example",
                Path.Combine(config, "prepopulation.xml"), Path.Combine(config, "filter.xslt"), out dataEntryXml);
            Console.WriteLine("Code: " + ack.Code);
            Console.WriteLine("Detail: " + ack.Detail);
            if (dataEntryXml.Length > 0)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(dataEntryXml);
                XmlTextWriter writer = new XmlTextWriter(Console.Out);
                writer.Formatting = Formatting.Indented;
                doc.WriteTo(writer);
                writer.Flush();
                Console.WriteLine();
            }
            return ack.Code == AcknowledgeCode.Success ? 0 : 1;
        }

        /// <summary>
        /// This machine has no COM registry, so the class is found by its ProgId attribute.
        /// </summary>
        static Type TypeFromProgId(string progId)
        {
            foreach (Type type in typeof(IWebApp).Assembly.GetTypes())
            {
                foreach (ProgIdAttribute attribute in type.GetCustomAttributes(typeof(ProgIdAttribute), false))
                {
                    if (attribute.Value == progId)
                    {
                        return type;
                    }
                }
            }
            throw new TypeLoadException("No class has the ProgId " + progId);
        }
    }
}
