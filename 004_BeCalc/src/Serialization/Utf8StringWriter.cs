/*
 * Reports UTF-8 encoding so XML written through it declares UTF-8.
 */
using System.IO;
using System.Text;

namespace BeCalc.Serialization;

public sealed class Utf8StringWriter : StringWriter
{
    public override Encoding Encoding => Encoding.UTF8;
}
