/*
 * Plain data holders for one mapping row and the result of comparing it, with both differences
 * recomputed from the two nullable values on each read.
 */
#pragma warning disable CS8618
using System;

namespace QualaRia.Models
{
    public class ComparisonEntry
    {
        public string XmlTableCode { get; set; } = string.Empty;
        public string XmlRowCode { get; set; } = string.Empty;
        public string XmlColumn { get; set; } = "sum";
        public string ExcelSheet { get; set; } = string.Empty;
        public string ExcelCell { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string Source { get; set; } = "res";
    }

    public class ComparisonResult
    {
        public ComparisonEntry Entry { get; set; } = new ComparisonEntry();
        public double? ExcelValue { get; set; }
        public double? XmlValue { get; set; }
        
        /// <summary>
        /// XML minus Excel, so a positive value means the XML figure is higher; null if either side
        /// is missing.
        /// </summary>
        public double? ValueDifference => (ExcelValue.HasValue && XmlValue.HasValue) 
            ? XmlValue.Value - ExcelValue.Value 
            : null;
            
        /// <summary>
        /// Null when either value is missing or the Excel value lies within 0.0001 of zero. For
        /// example, Excel 200 and XML 210 give 10 / 200 × 100 = 5.
        /// </summary>
        public double? PercentDifference => (ExcelValue.HasValue && XmlValue.HasValue && Math.Abs(ExcelValue.Value) > 0.0001)
            ? ((XmlValue.Value - ExcelValue.Value) / ExcelValue.Value) * 100.0
            : null;
            
        public string Status { get; set; } = "OK";
    }
}
