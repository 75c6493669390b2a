namespace Converter.ExcelConvert
{
    /// <summary>
    /// Kind of a file-name rule part or operation argument
    /// </summary>
    public enum PartTypeEnum { Value, Reference, Operation }

    /// <summary>
    /// Operation of a file-name rule; the name is written as the Name attribute
    /// </summary>
    public enum OperationValueEnum { Addition, Subtraction, Multiplication, Division }

    // The alignment and data type names are those of Excel-2003-XML (ss:Horizontal, ss:Vertical,
    // ss:Type) and are written to the template unchanged.
    public enum HorizontalAlignmentEnum { Left, Center, Right, Stretch }

    public enum VerticalAlignmentEnum { Top, Center, Bottom, Stretch }

    public enum TypeEnum { Number, String, DateTime, Boolean, Error }
}
