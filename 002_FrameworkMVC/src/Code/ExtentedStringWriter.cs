/*
 * StringWriter over a caller's StringBuilder whose Encoding property reports the encoding given at
 * construction instead of StringWriter's default UTF-16.
 */
using System.IO;
using System.Text;

namespace FrameworkMVC.Code {
    public sealed class ExtentedStringWriter : StringWriter {
        private readonly Encoding stringWriterEncoding;

        public ExtentedStringWriter(StringBuilder builder, Encoding desiredEncoding)
               : base(builder) {
            this.stringWriterEncoding = desiredEncoding;
        }

        public override Encoding Encoding {
            get { return stringWriterEncoding; }
        }
    }
}
