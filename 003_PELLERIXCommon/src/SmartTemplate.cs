/*
 * Holds template text, read from a stream as UTF-8 or given directly, and a map of named values
 * filled through Assign.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PELLERIX.Common
{
    public class SmartTemplate
    {
        private String content = "";

        private Dictionary<String, Object> ValueMap = new Dictionary<string, object>();

        public SmartTemplate(Stream file)
        {
            byte[] b = new byte[file.Length];
            file.Read(b, 0, (int)file.Length);
            content = Encoding.UTF8.GetString(b);
        }

        public SmartTemplate(String content)
        {
            this.content = content;
        }

        public void Assign(String name, Object value)
        {
            // Assigning an existing name again replaces its earlier value instead of throwing.
            ValueMap[name] = value;
        }
    }
}
