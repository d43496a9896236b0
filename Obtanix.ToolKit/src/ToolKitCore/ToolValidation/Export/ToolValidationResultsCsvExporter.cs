/*
 * Writes validation results to a stream as a CSV report, one section per rule that has ShowResults
 * true and at least one result. Each section has a header block, then the rule's export rows with
 * an empty record after the first row, then two empty records. Export creates the CsvWriter with
 * leaveOpen false and disposes it at the end, which also disposes the StreamWriter and the
 * caller's stream.
 */
namespace Obtanix.ToolKitCore.ToolValidation.Export
{
	using CsvHelper;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	public class ToolValidationResultsCsvExporter : IDisposable
	{
		public static string ExportFileExtension = ".csv";

		private CsvWriter _csvWriter;

		public ToolValidationResultsCsvExporter() { }

		/// <summary>
		/// Covers an Export that threw before FinishWriting. Because the field is nulled, a second
		/// call does nothing.
		/// </summary>
		public void Dispose()
		{
			this._csvWriter?.Dispose();
			this._csvWriter = null;
		}

		public void Export(Stream stream, string toolName, IEnumerable<ToolValidationRule> toolValidationRules, IEnumerable<IValidationResult> validationResults)
		{
			this._csvWriter = new CsvWriter(new StreamWriter(stream), System.Globalization.CultureInfo.InvariantCulture, false);

			foreach (var validationRule in toolValidationRules.Where(r => r.ShowResults == true))
			{
				// Results are matched by the rule's exact runtime type, so a derived rule does not
				// receive results recorded for its base type.
				IEnumerable<IValidationResult> results = validationResults.Where(r => r.RuleType == validationRule.GetType());
				if (results.Count() <= 0)
				{
					continue;
				}

				this.WriteHeader(toolName, validationRule.ExportInfo);
				this.WriteData(validationRule.GetExportData(results));
				this._csvWriter.NextRecord();
				this._csvWriter.NextRecord();
			}

			this.FinishWriting();
		}

		private void FinishWriting()
		{
			this._csvWriter.Flush();
			this._csvWriter?.Dispose();
			this._csvWriter = null;
		}

		private void WriteData(IEnumerable<string[]> exportData)
		{
			// The first array is treated as the heading row and gets a blank record after it.
			// Count and ElementAt walk exportData again on every pass.
			for (int i = 0; i < exportData.Count(); i++)
			{
				foreach (var column in exportData.ElementAt(i))
				{
					this._csvWriter.WriteField(column);
				}
				this._csvWriter.NextRecord();

				//write empty row after header row
				if (i == 0)
				{
					this._csvWriter.NextRecord();
				}
			}
		}

		/// <summary>
		/// The date and time are formatted with the current culture, not the invariant culture the
		/// writer uses for fields. Two NextRecord calls end the block with an empty record.
		/// </summary>
		private void WriteHeader(string toolName, string ruleInfo)
		{
			this._csvWriter.WriteField($"Report info : {ruleInfo}");
			this._csvWriter.NextRecord();
			this._csvWriter.WriteField($"Created by : {Environment.UserName}");
			this._csvWriter.NextRecord();
			this._csvWriter.WriteField($"Created date : {DateTime.Now}");
			this._csvWriter.NextRecord();
			this._csvWriter.WriteField($"Service Tool Name : {toolName}");
			this._csvWriter.NextRecord();
			this._csvWriter.NextRecord();

		}
	}
}
