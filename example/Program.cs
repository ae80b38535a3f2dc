/*
 * Command-line driver that runs Parser on the INPUT file and saves tree.xml, flowsheet.xml,
 * flowsheet.xaml and icons.xml into OUTDIR. It then prints a report for each further argument that
 * matches an ID attribute in the generated flowsheet.
 */
using System;
using System.IO;
using System.Xml;
using ISOParser;

namespace Example
{
    /// <summary>
    /// Runs the parser on a P&amp;ID : example INPUT OUTDIR [ID ...]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: example INPUT OUTDIR [ID ...]");
                return 1;
            }
            // If the directory already exists, this does nothing, so a rerun overwrites the
            // earlier outputs.
            Directory.CreateDirectory(args[1]);
            Parser parser = new Parser();
            parser.ViewerWidth = 200;
            parser.ViewerHeight = 200;
            parser.Load(args[0]).Save(Path.Combine(args[1], "tree.xml"));
            XmlDocument flowsheet = parser.GenXml(true);
            flowsheet.Save(Path.Combine(args[1], "flowsheet.xml"));
            using (StreamWriter sw = new StreamWriter(Path.Combine(args[1], "flowsheet.xaml")))
            {
                parser.GenXamlFile(sw);
            }
            parser.GenIcon().Save(Path.Combine(args[1], "icons.xml"));
            // Arguments from index 2 on are IDs. With exactly two arguments this loop is skipped
            // and the exit code is still 0.
            for (int i = 2; i < args.Length; i++)
            {
                // This matches an element at any depth and takes the first one in document order.
                XmlNode node = flowsheet.SelectSingleNode("//*[@ID='" + args[i] + "']");
                if (node == null)
                {
                    Console.WriteLine(args[i] + ": no element with this ID");
                    continue;
                }
                // Report fills this through its out parameter, and it is printed after the report
                // text.
                string code;
                Console.WriteLine("== " + args[i] + " (" + node.Name + ")");
                Console.WriteLine(parser.Report(node, args[i], node.Name, out code));
                Console.WriteLine(code);
            }
            return 0;
        }
    }
}
