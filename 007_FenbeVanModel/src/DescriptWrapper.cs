/*
 * Gives string access to five children of a description element. Each getter returns an empty
 * string when its child is missing. Each setter replaces the child text in place, adding the child
 * if needed.
 */
using System.Xml.Linq;

namespace FenbeVan.Model
{
    /// <summary>
    /// Strongly-typed view over a <c>&lt;DESCRIPT&gt;</c> element.
    /// </summary>
    public sealed class DescriptWrapper : WrapperBase
    {
        private readonly XElement _el;

        public DescriptWrapper(XElement el) : base(el) => _el = el;

        // ---- Property setters use SetElementValue ---------------------------

        public string Bbr
        {
            // Assigning null removes the bbr child, after which the getter reads an empty string;
            // the other properties behave the same way.
            get => _el.Element("bbr")?.Value ?? "";
            set => _el.SetElementValue("bbr", value);
        }

        public string Owner
        {
            get => _el.Element("owner")?.Value ?? "";
            set => _el.SetElementValue("owner", value);
        }

        public string Addr1
        {
            get => _el.Element("addr1")?.Value ?? "";
            set => _el.SetElementValue("addr1", value);
        }

        public string Addr2
        {
            get => _el.Element("addr2")?.Value ?? "";
            set => _el.SetElementValue("addr2", value);
        }

        public string Addr3
        {
            get => _el.Element("addr3")?.Value ?? "";
            set => _el.SetElementValue("addr3", value);
        }
    }
}
