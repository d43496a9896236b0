/*
 * Holds one validation finding: the rule type that produced it, a message, an image key, optional
 * custom data and a graph node search info. The search info serves as the navigation target and as
 * the source of every name. DisplayName comes from the node when it supplies visual attributes.
 * FullStackDisplayName joins the parents' display names and then the node's. The group names are
 * the search info's page and view names.
 */
namespace Obtanix.ToolKitCore.ToolValidation
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Transactions;
	using Obtanix.ToolKit.Search;
	using Obtanix.ToolKit.Tool;
	using Obtanix.ToolKit.ToolGraph;

	public class ValidationResult : IValidationResult
	{
		private const Char DisplayNameDelimiter = '|';
		/// <summary>
		/// Separator placed between names in FullStackDisplayName.
		/// </summary>
		private static readonly string DelimitingEntry = " | ";

		public ValidationResult(Type ruleType, ToolGraphNodeSearchInfo nodeSearchInfo, string message, string imageResourceKey)
		{
			NodeSearchInfo = nodeSearchInfo;
			ImageResourceKey = imageResourceKey;
			ValidationMessage = message;
			RuleType = ruleType;
		}

		/// <summary>
		/// Same as the constructor above, which leaves CustomData null.
		/// </summary>
		public ValidationResult(Type ruleType, ToolGraphNodeSearchInfo nodeSearchInfo, string message, string imageResourceKey, object customData)
		{
			NodeSearchInfo = nodeSearchInfo;
			ImageResourceKey = imageResourceKey;
			ValidationMessage = message;
			RuleType = ruleType;
			CustomData = customData;
		}

		public Type RuleType { get; }

		/// <summary>
		/// True exactly when NodeSearchInfo is non-null.
		/// </summary>
		public bool CanNavigate => NavigationObject != null;

		public object NavigationObject => NodeSearchInfo;
		public string DisplayName
		{
			get
			{
				if (NodeSearchInfo != null)
				{
					if (NodeSearchInfo.NodeToBeSearched is IVisualAttributesProvider nodeAsVisualAttributesProvider)
					{
						return nodeAsVisualAttributesProvider.DisplayName;
					}
				}

				return string.Empty;
			}
		}

		public string FullStackDisplayName
		{
			get
			{
				string retValue = string.Empty;
				if (NodeSearchInfo?.NodeToBeSearched != null)
				{
					// Reversing first and then pushing means Pop returns the parents in their
					// original order. Parents [A, B] with node C give "A | B | C". Parents without
					// visual attributes are skipped, and a name built only of whitespace is
					// replaced by the next one. A null node gives an empty string even when
					// parents exist.
					Stack<IToolGraphNode> parentsStack = new Stack<IToolGraphNode>(Enumerable.Reverse<IToolGraphNode>(NodeSearchInfo.Parents));
					while (parentsStack.Count > 0)
					{
						if (parentsStack.Pop() is IVisualAttributesProvider nodeAsVisualAttributesProvider)
						{
							if (!string.IsNullOrWhiteSpace(retValue))
							{
								retValue = $"{retValue}{DelimitingEntry}{nodeAsVisualAttributesProvider.DisplayName}";
							}
							else
							{
								retValue = nodeAsVisualAttributesProvider.DisplayName;
							}
						}
					}

					if (!string.IsNullOrWhiteSpace(this.DisplayName))
					{
						retValue = string.IsNullOrWhiteSpace(retValue) ? this.DisplayName : $"{retValue}{DelimitingEntry}{this.DisplayName}";
					}
				}

				return retValue;
			}
		}

		/// <summary>
		/// Unlike DisplayName, these two read NodeSearchInfo without a null check, so they throw
		/// when it is null.
		/// </summary>
		public virtual string GroupName => this.NodeSearchInfo.PageName;

		public virtual string MainGroupName => this.NodeSearchInfo.ViewName;
		public string ImageResourceKey { get; }
		public string ValidationImageResourceKey { get; }
		public string ValidationMessage { get; set; }
		public ToolGraphNodeSearchInfo NodeSearchInfo { get; }
		public object CustomData { get; }
	}
}
