/*
 * Declares shared enums for layout, difference status and field kind, plus interfaces for
 * checking, reading and writing a workbook input cell addressed by sheet and cell.
 */
namespace QualaRia.ModelCompare
{
    public enum BeLayout { Ver2604, Ver2606 }

    public enum DiffStatus { Match, Diff, Missing }

    public enum FieldKind { Number, Text, BoolJN }

    public interface IInputCellProbe
    {
        bool IsPopulated(string sheet, string cell);

        string ReadText(string sheet, string cell);
    }

    public interface IInputCellWriter
    {
        void WriteNumber(string sheet, string cell, double value);
        void WriteString(string sheet, string cell, string value);
        void ClearCell(string sheet, string cell);
    }
}
