/*
 * Builds an HTML report of the differences between two settings files, in two tables: value
 * differences with three columns (parameter name, reference file, other file), and name
 * differences listing parameters missing from one file. The constructor adds the heading, both
 * tables' title and header rows, and a paragraph between them to the document body. The Render
 * methods each append one row to the matching table through the held table fields. Most parameter
 * kinds have a pair of methods: one formats the original and target values with NumberFormat and a
 * culture, and the other draws the row from the formatted values. Close hands the built document
 * to the base class's SaveHtmlDocument.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using HtmlGenerator;
using Attribute = HtmlGenerator.Attribute;

namespace Obtanix.DataExporter
{
  /// <summary>
  /// Each Render call adds one row to a table that is already part of the document body, so rows
  /// appear in the order the calls are made.
  /// </summary>
  public class HtmlSettingsFileDifferenceFormatter : HtmlSettingsFileFormatter
  {
    /// <summary>
    /// Two-column table that RenderNameDifference appends to; its title and header rows are added
    /// in the constructor.
    /// </summary>
    private HtmlElement _nameDifferencesTable;
    /// <summary>
    /// Three-column table that every value-difference Render method appends to; the parameter name
    /// takes the first column and the value cells take the other two.
    /// </summary>
    private HtmlElement _valueDifferencesTable;

    /// <summary>
    /// The counts only go into the table titles; they are not checked against the number of rows
    /// rendered later.
    /// </summary>
    public HtmlSettingsFileDifferenceFormatter(string exportFilePath, string numberFormat, int valueDifferencesCount, string referenceFileName, string otherFileName, int nameDifferencesCount)
      : base(exportFilePath, HtmlStyle.GetSettingsDifferencesFileStyle())
    {
      // Set before any rendering, because every formatting call in this class reads NumberFormat.
      NumberFormat = numberFormat;
      AddHeader();
      _valueDifferencesTable = GetValueDifferencesTable(
        referenceFileName, otherFileName, valueDifferencesCount);
      // The value table is added to the body while still holding only its title and header rows;
      // later rows are added to the same element.
      _htmlDocument.Body.Add(_valueDifferencesTable);
      _nameDifferencesTable = GetNameDifferencesTable(nameDifferencesCount);
      // An empty paragraph separates the value differences table from the name differences table.
      _htmlDocument.Body.Add(Tag.P);
      _htmlDocument.Body.Add(_nameDifferencesTable);
    }

    /// <summary>
    /// Format string handed to every FormattedValues, DelayOnAsString and DelayOffAsString call
    /// made here.
    /// </summary>
    public string NumberFormat { get; private set; }

    /// <summary>
    /// Any rows rendered after this call are not part of what SaveHtmlDocument is handed here.
    /// </summary>
    public void Close()
    {
      SaveHtmlDocument();
    }

    public void RenderBasicParameterValueDifference(string name, string value1, string value2)
    {
      // value2 is added first, so it sits under the reference-file heading and value1 under the
      // other-file heading.
      HtmlElement row = Tag.Tr;
      row.Add(GetParameterNameDataCell(name));
      // Both values are escaped here, as the name cell is.
      row.Add(GetBasicParameterValueDifferenceDataCell(GetFormattedParameterName(value2)));
      row.Add(GetBasicParameterValueDifferenceDataCell(GetFormattedParameterName(value1)));
      _valueDifferencesTable.Add(row);
    }

    /// <summary>
    /// The name comes from the target parameter and the units from the original; both value lists
    /// are formatted with the same NumberFormat and culture.
    /// </summary>
    public void RenderArrayParameterValueDifference(ArrayParameter targetParameter, ArrayParameter originalParameter, System.Globalization.CultureInfo cultureInfo)
    {
      // Convert takes the original's formatted values first and the target's second, building one
      // composite list that CreateArrayTable draws.
      IList<CompositeValueFormatter> compositeValues = CompositeValueFormatter.Convert(
        originalParameter.FormattedValues(NumberFormat, cultureInfo), targetParameter.FormattedValues(NumberFormat, cultureInfo));
      RenderArrayParameterValueDifference(targetParameter.Name, compositeValues, originalParameter.Units);
    }
    /// <summary>
    /// The value cell spans two columns, so this row still fills the three columns of the value
    /// table.
    /// </summary>
    public void RenderArrayParameterValueDifference(ParameterName name, IList<CompositeValueFormatter> compositeValues, string units)
    {
      HtmlElement row = Tag.Tr;
      row.Add(GetParameterNameDataCell(name.DisplayName));
      HtmlElement valueDiffDataCell = GetValueDiffDataCell();
      HtmlElement arrayTable = CreateArrayTable(name, compositeValues, units);
      // The array table is nested in a one-cell table inside the spanning value cell.
      valueDiffDataCell.Add(Tag.Table.WithChild(Tag.Tr.WithChild(Tag.Td.WithChild(arrayTable))));
      row.Add(valueDiffDataCell);
      _valueDifferencesTable.Add(row);
    }

    /// <summary>
    /// Both Value properties are cast to LogicManagerValue, so a parameter holding any other value
    /// type throws InvalidCastException before a row is added.
    /// </summary>
    public void RenderLogicManagerParameterValueDifference(LogicManagerParameter targetParameter, LogicManagerParameter originalParameter, System.Globalization.CultureInfo cultureInfo)
    {
      LogicManagerValue originalLogicManagerValue = (LogicManagerValue)originalParameter.Value;
      LogicManagerValue targetLogicManagerValue = (LogicManagerValue)targetParameter.Value;
      // Each CompositeValueFormatter pairs the original's text first with the target's text
      // second; the delay texts come from each parameter's descriptor.
      CompositeValueFormatter logicValue = new CompositeValueFormatter(originalParameter.Value.ToString(), targetParameter.Value.ToString());
      CompositeValueFormatter delayOnText = new CompositeValueFormatter(originalParameter.Descriptor.DelayOnText, targetParameter.Descriptor.DelayOnText);
      CompositeValueFormatter delayOnValue = new CompositeValueFormatter(originalLogicManagerValue.DelayOnAsString(NumberFormat, cultureInfo), targetLogicManagerValue.DelayOnAsString(NumberFormat, cultureInfo));
      CompositeValueFormatter delayOffText = new CompositeValueFormatter(originalParameter.Descriptor.DelayOffText, targetParameter.Descriptor.DelayOffText);
      CompositeValueFormatter delayOffValue = new CompositeValueFormatter(originalLogicManagerValue.DelayOffAsString(NumberFormat, cultureInfo), targetLogicManagerValue.DelayOffAsString(NumberFormat, cultureInfo));
      // The row takes its name and delay units from the original parameter only.
      RenderLogicManagerParameterValueDifference(originalParameter.Name, logicValue, delayOnText, delayOnValue, delayOffText, delayOffValue, originalParameter.Descriptor.DelayUnits);
    }
    public void RenderLogicManagerParameterValueDifference(ParameterName name, CompositeValueFormatter logicValue, CompositeValueFormatter delayOnText, CompositeValueFormatter delayOnValue, CompositeValueFormatter delayOffText, CompositeValueFormatter delayOffValue, string delayUnits)
    {
      HtmlElement row = Tag.Tr;
      row.Add(GetParameterNameDataCell(name.DisplayName));
      HtmlElement valueDiffDataCell = GetValueDiffDataCell();
      // Uses the seven-argument CreateLogicManager, so the name cell gets the LogicManagerLeftCell
      // style.
      HtmlElement logicManager = CreateLogicManager(name, logicValue, delayOnText, delayOnValue, delayOffText, delayOffValue, delayUnits);
      valueDiffDataCell.Add(logicManager);
      row.Add(valueDiffDataCell);
      _valueDifferencesTable.Add(row);
    }

    /// <summary>
    /// Reads only the first index array of each table and requires at least one on both, otherwise
    /// indexing throws.
    /// </summary>
    public void Render2DLookupTableParameterValueDifference(LookupTableParameter targetParameter, LookupTableParameter originalParameter, System.Globalization.CultureInfo cultureInfo)
    {
      IArrayParameter originalIndex = originalParameter.IndexArrays[0];
      IArrayParameter targetIndex = targetParameter.IndexArrays[0];
      IArrayParameter originalOutput = originalParameter.OutputArray;
      IArrayParameter targetOutput = targetParameter.OutputArray;

      IList<CompositeValueFormatter> indexComposite = CompositeValueFormatter.Convert(
        originalIndex.FormattedValues(NumberFormat, cultureInfo), targetIndex.FormattedValues(NumberFormat, cultureInfo));
      IList<CompositeValueFormatter> outputComposite = CompositeValueFormatter.Convert(
        originalOutput.FormattedValues(NumberFormat, cultureInfo), targetOutput.FormattedValues(NumberFormat, cultureInfo));
      // Names and units come from the original parameter's index and output arrays.
      Render2DLookupTableParameterValueDifference(originalParameter.Name, originalIndex.Name, indexComposite, originalIndex.Units, originalOutput.Name, outputComposite, originalOutput.Units);
    }
    /// <summary>
    /// Same layout as the array case: the lookup table is nested in a one-cell table inside a value
    /// cell spanning two columns.
    /// </summary>
    public void Render2DLookupTableParameterValueDifference(ParameterName name, ParameterName indexName, IList<CompositeValueFormatter> indexValues, string indexUnits, ParameterName outputName, IList<CompositeValueFormatter> outputValues, string outputUnits)
    {
      HtmlElement row = Tag.Tr;
      row.Add(GetParameterNameDataCell(name.DisplayName));
      HtmlElement valueDiffDataCell = GetValueDiffDataCell();

      HtmlElement lookupTable = Create2DLookupTable(indexName, indexValues, indexUnits, outputName, outputValues, outputUnits);
      valueDiffDataCell.Add(Tag.Table.WithChild(Tag.Tr.WithChild(Tag.Td.WithChild(lookupTable))));

      row.Add(valueDiffDataCell);
      _valueDifferencesTable.Add(row);
    }

    /// <summary>
    /// IndexArrays[0] is treated as the vertical index and IndexArrays[1] as the horizontal one, so
    /// both parameters need at least two index arrays.
    /// </summary>
    public void Render3DLookupTableParameterValueDifference(LookupTableParameter targetParameter, LookupTableParameter originalParameter, System.Globalization.CultureInfo cultureInfo)
    {
      IArrayParameter origVertIndex = originalParameter.IndexArrays[0];
      IArrayParameter origHorzIndex = originalParameter.IndexArrays[1];
      IArrayParameter targetVertIndex = targetParameter.IndexArrays[0];
      IArrayParameter targetHorzIndex = targetParameter.IndexArrays[1];
      IArrayParameter origOutput = originalParameter.OutputArray;
      IArrayParameter targetOutput = targetParameter.OutputArray;

      IList<CompositeValueFormatter> vertIndexComposite = CompositeValueFormatter.Convert(
        origVertIndex.FormattedValues(NumberFormat, cultureInfo), targetVertIndex.FormattedValues(NumberFormat, cultureInfo));
      IList<CompositeValueFormatter> horzIndexComposite = CompositeValueFormatter.Convert(
        origHorzIndex.FormattedValues(NumberFormat, cultureInfo), targetHorzIndex.FormattedValues(NumberFormat, cultureInfo));
      IList<CompositeValueFormatter> outputComposite = CompositeValueFormatter.Convert(
        originalParameter.OutputArray.FormattedValues(NumberFormat, cultureInfo), targetOutput.FormattedValues(NumberFormat, cultureInfo));
      // The index units come from the original arrays while the output units come from the
      // target's output array.
      Render3DLookupTableParameterValueDifference(
        originalParameter.Name, origVertIndex.Name, origHorzIndex.Name, originalParameter.OutputArray.Name,
        vertIndexComposite, origVertIndex.Units, horzIndexComposite, origHorzIndex.Units, outputComposite, targetOutput.Units);
    }
    public void Render3DLookupTableParameterValueDifference(ParameterName name, ParameterName vertIndexName, ParameterName horzIndexName, ParameterName outputName,
      IList<CompositeValueFormatter> vertIndexValues, string vertIndexUnits, IList<CompositeValueFormatter> horzIndexValues, string horzIndexUnits, IList<CompositeValueFormatter> outputValues, string outputUnits)
    {
      HtmlElement row = Tag.Tr;
      row.Add(GetParameterNameDataCell(name.DisplayName));
      HtmlElement valueDiffDataCell = GetValueDiffDataCell();
      HtmlElement lookupTable = Create3DLookupTable(vertIndexName, vertIndexValues, vertIndexUnits, horzIndexName, horzIndexValues, horzIndexUnits, outputName, outputValues, outputUnits);
      valueDiffDataCell.Add(Tag.Table.WithChild(Tag.Tr.WithChild(Tag.Td.WithChild(lookupTable))));
      row.Add(valueDiffDataCell);
      _valueDifferencesTable.Add(row);
    }

    /// <summary>
    /// Draws a difference where the two parameters may be of different kinds, rendering each side
    /// on its own with CreateCompositeDataTypeDifferenceElement instead of pairing values; the name
    /// comes from the target.
    /// </summary>
    public void RenderCompositeDataTypeDifference(IParameter targetParameter, IParameter originalParameter, System.Globalization.CultureInfo cultureInfo)
    {
      HtmlElement row = Tag.Tr;
      row.Add(GetParameterNameDataCell(targetParameter.Name.DisplayName));

      HtmlElement table = Tag.Table;
      // The header style names mark which file each side belongs to: File1 for the original, File2
      // for the target.
      HtmlElement originalElement = CreateCompositeDataTypeDifferenceElement(originalParameter, cultureInfo, "File1DifferenceHeader");
      HtmlElement targetElement = CreateCompositeDataTypeDifferenceElement(targetParameter, cultureInfo, "File2DifferenceHeader");
      // If either side is basic, each side gets its own cell, giving name plus two cells to match
      // the table's three columns; the original always goes first.
      if ((targetParameter is IBasicParameter) || (originalParameter is IBasicParameter))
      {
        if (originalParameter is IBasicParameter)
        {
          row.Add(GetBasicSettingDifferenceDataCell(originalElement));
        }
        else
        {
          row.Add(GetComplexSettingDifferenceDataCell(originalElement));
        }
        if (targetParameter is IBasicParameter)
        {
          row.Add(GetBasicSettingDifferenceDataCell(targetElement));
        }
        else
        {
          row.Add(GetComplexSettingDifferenceDataCell(targetElement));
        }
      }
      else
      {
        // Otherwise both sides go into one cell spanning two columns, stacked as two rows with the
        // original above the target.
        HtmlElement valueDiffDataCell = GetValueDiffDataCell();
        table.Add(GetCompositeSettingDifferenceRow(Tag.Td.WithAttribute(CenterAlignAttribute).WithChild(originalElement)));
        table.Add(GetCompositeSettingDifferenceRow(Tag.Td.WithAttribute(CenterAlignAttribute).WithChild(targetElement)));
        valueDiffDataCell.Add(table);
        row.Add(valueDiffDataCell);
      }
      _valueDifferencesTable.Add(row);
    }

    /// <summary>
    /// Only the parameter name is escaped; missingFileName is put into its cell as given.
    /// </summary>
    public void RenderNameDifference(ParameterName name, string missingFileName)
    {
      HtmlElement row = Tag.Tr; 
      row.Add(GetNameDiffDataCell(GetFormattedParameterName(name.DisplayName)));
      row.Add(GetNameDiffDataCell(missingFileName));
      _nameDifferencesTable.Add(row);
    }

    #region Private Methods

    /// <summary>
    /// Same width and class as the name cells of the value table, but the caller decides whether
    /// the text is escaped.
    /// </summary>
    private HtmlElement GetNameDiffDataCell(string text)
    {
      return Tag.Td.WithAttribute(Attribute.Width(ParameterNameCellWidth))
        .WithClass("Name")
        .WithInnerText(text);
    }

    /// <summary>
    /// Wraps one side of a composite difference in a one-cell table inside a centred cell, giving
    /// one row of the stacked layout.
    /// </summary>
    private HtmlElement GetCompositeSettingDifferenceRow(HtmlElement contentElement)
    {
      HtmlElement table = Tag.Table.WithChild(Tag.Tr.WithChild(contentElement));
      return Tag.Tr.WithChild(Tag.Td.WithAttribute(CenterAlignAttribute).WithChild(table));
    }

    /// <summary>
    /// Expects a table row as content, which is what CreateCompositeDataTypeDifferenceElement
    /// returns for basic parameters.
    /// </summary>
    private HtmlElement GetBasicSettingDifferenceDataCell(HtmlElement contentElement)
    {
      return Tag.Td
        .WithClass("BasicParameterDifference")
        .WithChild(Tag.Table.WithChild(contentElement));
    }

    /// <summary>
    /// Wraps content that is a whole element such as a table in a row and cell first, so it can sit
    /// inside the table.
    /// </summary>
    private HtmlElement GetComplexSettingDifferenceDataCell(HtmlElement contentElement)
    {
      return Tag.Td.WithAttribute(CenterAlignAttribute)
        .WithClass("BasicParameterDifference")
        .WithChild(Tag.Table.WithChild(Tag.Tr.WithChild(Tag.Td.WithChild(contentElement))));
    }

    /// <summary>
    /// Draws one parameter's values without any pairing, checking its type in the order array,
    /// lookup table, logic manager, basic; a parameter matching several types takes the first
    /// branch.
    /// </summary>
    private HtmlElement CreateCompositeDataTypeDifferenceElement(IParameter parameter, System.Globalization.CultureInfo cultureInfo, string headerStyle)
    {
      // Array and lookup table results use the given headerStyle, so the file-specific style
      // reaches their name cells.
      ArrayParameter currentArrayParameter = parameter as ArrayParameter;
      if (currentArrayParameter != null)
      {
        return CreateArrayTable(currentArrayParameter.Name, CompositeValueFormatter.Convert(
          currentArrayParameter.FormattedValues(NumberFormat, cultureInfo)), currentArrayParameter.Units, headerStyle);
      }
      LookupTableParameter currentTableParameter = parameter as LookupTableParameter;
      if (currentTableParameter != null)
      {
        // Exactly one index array takes the 2D path; any other count takes the 3D path, which
        // reads the first two entries.
        if (currentTableParameter.IndexArrays.Length == 1)
        {
          IArrayParameter originalIndex = currentTableParameter.IndexArrays[0];
          IArrayParameter originalOutput = currentTableParameter.OutputArray;
          IList<CompositeValueFormatter> indexComposite = CompositeValueFormatter.Convert(
            originalIndex.FormattedValues(NumberFormat, cultureInfo));
          IList<CompositeValueFormatter> outputComposite = CompositeValueFormatter.Convert(
            originalOutput.FormattedValues(NumberFormat, cultureInfo));
          return Create2DLookupTable(originalIndex.Name, indexComposite, originalIndex.Units, originalOutput.Name, outputComposite, originalOutput.Units, headerStyle);
        }
        else
        {
          IArrayParameter origVertIndex = currentTableParameter.IndexArrays[0];
          IArrayParameter origHorzIndex = currentTableParameter.IndexArrays[1];
          IArrayParameter origOutput = currentTableParameter.OutputArray;
          IList<CompositeValueFormatter> vertIndexValues = CompositeValueFormatter.Convert(
            origVertIndex.FormattedValues(NumberFormat, cultureInfo));
          IList<CompositeValueFormatter> horzIndexValues = CompositeValueFormatter.Convert(
            origHorzIndex.FormattedValues(NumberFormat, cultureInfo));
          IList<CompositeValueFormatter> outputValues = CompositeValueFormatter.Convert(
            origOutput.FormattedValues(NumberFormat, cultureInfo));
          return Create3DLookupTable(origVertIndex.Name, vertIndexValues, origVertIndex.Units, origHorzIndex.Name, horzIndexValues, origHorzIndex.Units, origOutput.Name, outputValues, origOutput.Units, headerStyle);
        }
      }
      LogicManagerParameter currentLogicManagerParameter = parameter as LogicManagerParameter;
      if (currentLogicManagerParameter != null)
      {
        LogicManagerValue origValues = (LogicManagerValue)currentLogicManagerParameter.Value;
        CompositeValueFormatter logicValue = new CompositeValueFormatter(currentLogicManagerParameter.Value.ToString());
        CompositeValueFormatter delayOnText = new CompositeValueFormatter(currentLogicManagerParameter.Descriptor.DelayOnText);
        CompositeValueFormatter delayOnValue = new CompositeValueFormatter(origValues.DelayOnAsString(NumberFormat, cultureInfo));
        CompositeValueFormatter delayOffText = new CompositeValueFormatter(currentLogicManagerParameter.Descriptor.DelayOffText);
        CompositeValueFormatter delayOffValue = new CompositeValueFormatter(origValues.DelayOffAsString(NumberFormat, cultureInfo));
        return CreateLogicManager(currentLogicManagerParameter.Name, logicValue, delayOnText, delayOnValue, delayOffText, delayOffValue, currentLogicManagerParameter.Descriptor.DelayUnits, headerStyle);
      }
      // A basic parameter gives a single row holding its escaped text value, not a cell or a
      // table.
      IBasicParameter basicParameter = parameter as IBasicParameter;
      if (basicParameter != null)
      {
        return Tag.Tr.WithChild(Tag.Td.WithInnerText(GetFormattedParameterName(basicParameter.TextValue.ToString())));
      }
      // A parameter of none of these kinds yields an empty cell.
      return Tag.Td;
    }

    /// <summary>
    /// The name cell gets the LogicManagerLeftCell style here; the overload below lets the
    /// composite path pass a file header style instead.
    /// </summary>
    private HtmlElement CreateLogicManager(ParameterName name, CompositeValueFormatter logicValue, CompositeValueFormatter delayOnText, CompositeValueFormatter delayOnValue, CompositeValueFormatter delayOffText, CompositeValueFormatter delayOffValue, string delayUnits)
    {
      return CreateLogicManager(name, logicValue, delayOnText, delayOnValue, delayOffText, delayOffValue, delayUnits, "LogicManagerLeftCell");
    }
    /// <summary>
    /// The table is three cells wide: the name and a value spanning two columns on the first row,
    /// then text, value and units on each delay row.
    /// </summary>
    private HtmlElement CreateLogicManager(ParameterName name, CompositeValueFormatter logicValue, CompositeValueFormatter delayOnText, CompositeValueFormatter delayOnValue, CompositeValueFormatter delayOffText, CompositeValueFormatter delayOffValue, string delayUnits, string headerStyle)
    {
      HtmlElement table = Tag.Table.WithAttribute(Attribute.CellSpacing("0"));
      HtmlElement logicRow = Tag.Tr;
      logicRow.Add(Tag.Td.WithClass(headerStyle).WithInnerText(name.LastSubName));
      // ColSpan 2 lines the logic value up with the value and units cells of the two delay rows
      // below.
      logicRow.Add(logicValue.GetHtmlElement("LogicManagerLeftCell").WithAttribute(Attribute.ColSpan("2")));
      HtmlElement delayOnRow = GetLogicManagerDelayRow(delayOnText, delayOnValue, delayUnits);
      HtmlElement delayOffRow = GetLogicManagerDelayRow(delayOffText, delayOffValue, delayUnits);
      table.Add(logicRow);
      table.Add(delayOnRow);
      table.Add(delayOffRow);
      return table;
    }

    /// <summary>
    /// Text and units use the left-cell style and only the value uses the right-cell style; the
    /// same units string is used for the on and off rows.
    /// </summary>
    private HtmlElement GetLogicManagerDelayRow(CompositeValueFormatter delayText, CompositeValueFormatter delayValue, string delayUnits)
    {
      HtmlElement row = Tag.Tr;
      row.Add(delayText.GetHtmlElement("LogicManagerLeftCell"));
      row.Add(delayValue.GetHtmlElement("LogicManagerRightCell"));
      row.Add(Tag.Td.WithAttribute(Attribute.Class("LogicManagerLeftCell")).WithInnerText(delayUnits));
      return row;
    }

    /// <summary>
    /// Spans the two file columns of the value table, so a single nested element can show both
    /// files' values.
    /// </summary>
    private HtmlElement GetValueDiffDataCell()
    {
      return Tag.Td.WithAttribute(Attribute.ColSpan("2"))
        .WithClass("TableGridCell")
        .WithAttribute(CenterAlignAttribute);
    }

    /// <summary>
    /// The name is escaped before it becomes the cell's text.
    /// </summary>
    private HtmlElement GetParameterNameDataCell(string name)
    {
      return Tag.Td.WithAttribute(Attribute.Width(ParameterNameCellWidth))
        .WithClass("Name")
        .WithInnerText(GetFormattedParameterName(name));
    }

    /// <summary>
    /// Replaces each '&lt;' with "&amp;lt;" and each '&gt;' with "&amp;gt;", copying every other
    /// character as is; for example "a&lt;b&gt;" becomes "a&amp;lt;b&amp;gt;".
    /// </summary>
    private string GetFormattedParameterName(string name)
    {
      string output = "";
      // An empty name gives an empty string, and a null name throws NullReferenceException on
      // name.Length.
      for (int i = 0; i < name.Length; ++i)
      {
        if (name[i] == '<')
          output += "&lt;";
        else if (name[i] == '>')
          output += "&gt;";
        else
          output += name[i];
      }
      return output;
    }

    private HtmlElement GetBasicParameterValueDifferenceDataCell(string value)
    {
      return Tag.Td
        .WithClass("BasicParameterDifference")
        .WithChild(Tag.Table
          .WithChild(Tag.Tr
            .WithChild(Tag.Td.WithInnerText(value))
          )
        );
    }

    /// <summary>
    /// Writes the report heading and a date line, and must run before the tables are added so it
    /// comes first in the body.
    /// </summary>
    private void AddHeader()
    {
      _htmlDocument.Body.Add(Tag.H1.WithInnerText("Settings File Differences"));
      // DateTime.Now.ToString() uses the current culture's format, so the date text depends on the
      // machine.
      _htmlDocument.Body.Add(Tag.P.WithInnerText("Date: " + DateTime.Now.ToString()));
    }

    /// <summary>
    /// The title cell spans three columns to cover the name column and both file columns; with
    /// valueDifferencesCount 4 it reads "Value Differences (4)".
    /// </summary>
    private HtmlElement GetValueDifferencesTable(string referenceFileName, string otherFileName, int valueDifferencesCount)
    {
      HtmlElement table = GetDifferencesTable();
      table.Add(Tag.Tr
        .WithChild(Tag.Td.WithClass("Name").WithAttribute(Attribute.ColSpan("3")).WithChild(Tag.H2.WithInnerText("Value Differences (" + valueDifferencesCount.ToString() + ")"))));
      HtmlElement nameHeaderRow = Tag.Tr;
      nameHeaderRow.Add(Tag.Td.WithClass("Name").WithAttribute(CenterAlignAttribute).WithChild(Tag.H3.WithInnerText("Parameter Name")));
      // Each file column's heading gets its own background colour, and the other file's heading
      // also gets white text.
      nameHeaderRow.Add(Tag.Td.WithClass("Name").WithAttribute(Attribute.BgColor("99FF00")).WithChild(Tag.H3.WithInnerText(referenceFileName)));
      nameHeaderRow.Add(Tag.Td.WithClass("Name").WithAttribute(Attribute.BgColor("9900FF")).WithStyle("color:White").WithChild(Tag.H3.WithInnerText(otherFileName)));
      table.Add(nameHeaderRow);
      return table;
    }

    /// <summary>
    /// Only two columns, parameter name and the file it is missing from, so its title cell spans
    /// two.
    /// </summary>
    private HtmlElement GetNameDifferencesTable(int nameDifferencesCount)
    {
      HtmlElement table = GetDifferencesTable();
      table.Add(Tag.Tr
        .WithChild(Tag.Td.WithAttribute(Attribute.ColSpan("2")).WithClass("Name").WithChild(Tag.H2.WithInnerText("Name Differences (" + nameDifferencesCount.ToString() + ")"))));
      HtmlElement nameHeaderRow = Tag.Tr;
      nameHeaderRow.Add(Tag.Td.WithClass("Name").WithAttribute(CenterAlignAttribute).WithChild(Tag.H3.WithInnerText("Parameter Name")));
      nameHeaderRow.Add(Tag.Td.WithClass("Name").WithChild(Tag.H3.WithInnerText("Settings missing from:")));
      table.Add(nameHeaderRow);
      return table;
    }

    /// <summary>
    /// Each read builds an Align attribute set to "center", and it is read separately for each
    /// element that needs centring.
    /// </summary>
    private HtmlAttribute CenterAlignAttribute
    {
      get 
      {
        HtmlAttribute centerAlign = Attribute.Align;
        centerAlign.SetValue("center");
        return centerAlign;
      }
    }

    /// <summary>
    /// No spacing between cells, collapsed borders and padding of 5, shared by both difference
    /// tables.
    /// </summary>
    private HtmlElement GetDifferencesTable()
    {
      return Tag.Table.WithAttribute(Attribute.CellSpacing("0")).WithStyle("border-collapse:collapse;").WithAttribute(Attribute.CellPadding("5"));
    }

    #endregion
  }
}
