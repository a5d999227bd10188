/*
 * A StringWriter that reports UTF-8 as its Encoding, so an XmlWriter writing to it declares utf-8
 * and not utf-16.
 */
using System;
using System.IO;
using System.Text;

namespace Zenlelio.Micro.UI.Configuration {

    public class UTF8StringWriter : StringWriter {

        public override String ToString() {
            return base.ToString();
        }

        public override Encoding Encoding {
            get {
                return Encoding.UTF8;
            }
        }
    }
}
