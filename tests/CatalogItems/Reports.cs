/*
 * Declares the fixtures that the catalog tests look up by key: a key attribute subclass, report
 * types that carry one or more keys, and lazy attribute catalogs over reports, colors and sizes.
 * TimedReport carries two keys and takes the matching attribute in its constructor. PlainReport
 * passes null to its base. Big and Large share the key "big", so a lookup of that key has two
 * candidate types.
 */
using DomainModel.Core;

namespace CatalogItems
{
    public sealed class ReportKeyAttribute : CatalogKeyAttribute
    {
        public ReportKeyAttribute(string key) : base(key) { }
    }

    public abstract class Report : AttributedCatalogItem<ReportKeyAttribute>
    {
        protected Report(ReportKeyAttribute attribute) : base(attribute) { }

        /// <summary>
        /// Key is null for a report built without an attribute, as PlainReport is, and otherwise
        /// falls back on the inherited CatalogKey. For a TimedReport looked up as "nightly", it
        /// gives "nightly".
        /// </summary>
        public string Key { get { return Attribute == null ? null : CatalogKey; } }
    }

    [ReportKey("daily"), ReportKey("nightly")]
    public sealed class TimedReport : Report
    {
        public TimedReport(ReportKeyAttribute attribute) : base(attribute) { }
    }

    [ReportKey("plain")]
    public sealed class PlainReport : Report
    {
        public PlainReport() : base(null) { }
    }

    public sealed class ReportCatalog : LazyAttributeCatalog<ReportCatalog, ReportKeyAttribute, Report> { }

    public interface IColorItem { }

    [ReportKey("red")]
    public sealed class Red : IColorItem { }

    public sealed class ColorCatalog : LazyAttributeCatalog<ColorCatalog, ReportKeyAttribute, IColorItem> { }

    /// <summary>Two items with one key, which no lookup may pass over.</summary>
    public interface ISizeItem { }

    [ReportKey("big")]
    public sealed class Big : ISizeItem { }

    [ReportKey("big")]
    public sealed class Large : ISizeItem { }

    public sealed class SizeCatalog : LazyAttributeCatalog<SizeCatalog, ReportKeyAttribute, ISizeItem> { }
}
