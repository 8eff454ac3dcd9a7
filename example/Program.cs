/*
 * Runs three demonstrations in turn and prints each result to the console. First it fills a
 * Template2 text template with a user name and a list of FileEntry rows. Next it has
 * DataContractSerializer write a Delivery with two items as indented XML. Last it geocodes and
 * reverse geocodes through RestServices. That last part needs MapServices.Start to have run first,
 * because the requests reach the local places file only through the WebRequest prefixes that Start
 * registers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using ElneRel.SmartDispo.BusinessObjects;
using PELLERIX.Common;
using PELLERIX.Maps;
using Stubs.MapServices;
using WMGeo;
using Location = PELLERIX.Maps.Location;

namespace PELLERIX.Example
{
    /// <summary>
    /// A short tour of the libraries: a text template, a delivery written as XML, and geocoding
    /// against the local map services stand-in (stubs/MapServices).
    /// </summary>
    class Program
    {
        class FileEntry
        {
            public string Name { get; set; }
            public long Size { get; set; }
        }

        static void Main()
        {
            Template2 template = new Template2(
                "Files for {user}:\n" +
                "<f:for each=\"{files}\" as=\"file\" indexname=\"i\">{i}. {file.Name}: <f:format.bytes>{file.Size}</f:format.bytes>\n</f:for>" +
                "<f:if condition=\"{files.Count} > 2\"><f:then>Many files.</f:then><f:else>Few files.</f:else></f:if>\n");
            template.Assign("user", "Anna");
            template.Assign("files", new List<FileEntry> { new FileEntry { Name = "report.pdf", Size = 1536 }, new FileEntry { Name = "map.png", Size = 5242880 } });
            Console.WriteLine(template.Render());

            Delivery delivery = new Delivery { DeliveryID = 1, Name = "Gravel to site 7", SourceAddress = new Address() };
            delivery.DeliveryItems.Add(new DeliveryItem { DeliveryItemID = 1, Amount = 12, Comment = "Pallets" });
            delivery.DeliveryItems.Add(new DeliveryItem { DeliveryItemID = 2, Amount = 3, Comment = "Bags" });
            StringBuilder xml = new StringBuilder();
            // The XmlWriter buffers its output, and disposing it at the end of the using block
            // flushes into the StringBuilder, so the XML is complete only after the block ends and
            // is printed.
            using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { Indent = true }))
                new DataContractSerializer(typeof(Delivery)).WriteObject(writer, delivery);
            Console.WriteLine(xml);
            Console.WriteLine();

            // Start has to come before the RestServices calls: it starts the local listener and
            // registers the redirects for the service addresses, and later calls return the same
            // running instance.
            MapServices.Start();
            // The key is handed over directly: Map, which holds the keys, is a WPF control that Mono
            // cannot load.
            RestServices.Backend = RestServiceBackend.rsbMapQuest;
            // The local services accept any non-empty key; an empty key is answered with status
            // 401.
            foreach (Location found in RestServices.Geocode("example-key", "en-US", "Marienplatz"))
                Console.WriteLine("Geocoded: " + found.Name + " at " + found.Point.Y + ", " + found.Point.X);
            // X holds the longitude (7.44) and Y the latitude (46.95), which matches the Y, X
            // order printed above and the 46.95, 7.44 shown in the message below.
            Location nearest = RestServices.ReverseGeocode("example-key", "en-US", new Point2D(7.44, 46.95));
            Console.WriteLine("Reverse geocoded 46.95, 7.44: " + (nearest == null ? "nothing" : nearest.Name));
        }
    }
}
