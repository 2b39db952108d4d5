/*
 * Wraps a comments element and its lines. Each line wrapper reads and writes its text in the line
 * element's id child. The container only holds the list of line wrappers supplied by the caller.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace FenbeVan.Model
{
    /// <summary>
    /// Strongly-typed view over a <c>&lt;COMMENTS&gt;</c> element.
    /// </summary>
    public sealed class CommentLineWrapper : WrapperBase
    {
        private readonly XElement _el;
        public CommentLineWrapper(XElement el) : base(el) => _el = el;

        public string Text
        {
            get => _el.Element("id")?.Value ?? "";
            set => _el.SetElementValue("id", value);
        }
    }

    public sealed class CommentsWrapper : WrapperBase
    {
        public CommentsWrapper(XElement el, IReadOnlyList<CommentLineWrapper> lines)
            : base(el) => Lines = lines;

        public IReadOnlyList<CommentLineWrapper> Lines { get; }
    }
}
