/*
 * A search dialog whose token grid lists common regular-expression pieces. Picking a token splices
 * its text into the editable search combo box, at the caret or over the selected text. The grid
 * selection is then cleared so the same token can be picked again. Selections in the results grid
 * are dropped at once, and on load focus goes to the combo box's inner text box.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obtanix.ToolKitWpf.Dialogs
{
	/// <summary>
	/// Interaction logic for SearchView.xaml
	/// </summary>
	public partial class SearchView : CustomWindow
	{
		/// <summary>
		/// Static, so all dialog instances share one token list, exposed through RegexTokens.
		/// </summary>
		private static readonly RegexToken[] _regexTokens = new RegexToken[]
		{
			new RegexToken(token: @".", description: "Match any single character"),
			new RegexToken(token: @".*", description: "Match any character zero or more times"),
			new RegexToken(token: @".+", description: "Match any character one or more times"),
			new RegexToken(token: @"[abc]", description: "Match any character in the set 'abc'"),
			new RegexToken(token: @"[^abc]", description: "Match any character not in the set 'abc'"),
			new RegexToken(token: @"[a-f]", description: "Match any character in the range a through f"),
			new RegexToken(token: @"\w", description: "Match any word"),
			new RegexToken(token: @"\d", description: "Match any numeric character"),
			new RegexToken(token: @"?", description: "Match preceding character zero or one time"),
			new RegexToken(token: @"*", description: "Match preceding character zero or more times"),
			new RegexToken(token: @"+", description: "Match preceding character one or more times"),
			new RegexToken(token: @"\b", description: "Match at begining or end of word"),
			new RegexToken(token: @"^", description: "Match at the begining of a string"),
			new RegexToken(token: @"$", description: "Match at the end of a string"),
		};



		public SearchView()
		{
			InitializeComponent();
		}





		public RegexToken[] RegexTokens => _regexTokens;





		private void _tokensDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only a single newly selected item is acted on; a deselection, which adds nothing, is
			// ignored.
			if(e.AddedItems.Count == 1)
			{
				if(e.AddedItems[0] is RegexToken)
				{
					RegexToken token = e.AddedItems[0] as RegexToken;

					TextBox searchTextBox = GetComboBoxTextBox(comboBox: _searchComboBox);

					// With no selection, "ab" with the caret at 1 and token ".*" becomes "a.*b";
					// with "b" selected in "abc", the text becomes "a.*c".
					_searchComboBox.Text = string.IsNullOrEmpty(value: searchTextBox.SelectedText)
						? _searchComboBox.Text.Insert(startIndex: searchTextBox.CaretIndex, value: token.Token)
						: _searchComboBox.Text.Remove(startIndex: searchTextBox.SelectionStart, count: searchTextBox.SelectionLength).Insert(startIndex: searchTextBox.SelectionStart, value: token.Token);

					// The caret goes to the end of the whole text, not just after the inserted
					// token.
					_searchComboBox.Focus();
					searchTextBox.SelectionLength = 0;
					searchTextBox.CaretIndex = _searchComboBox.Text.Length;

					// Clearing lets the same token raise a new selection change when it is picked
					// again.
					_tokensDataGrid.UnselectAllCells();
				}
			}
		}

		private void _resultsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_resultsDataGrid.UnselectAllCells();
		}

		private TextBox GetComboBoxTextBox(ComboBox comboBox)
		{
			// Relies on the template naming its editable text box "PART_EditableTextBox", as WPF's
			// editable ComboBox template does.
			return (TextBox)comboBox.Template.FindName(name: "PART_EditableTextBox", templatedParent: comboBox);
		}

		private void _tokensDataGrid_KeyDown(object sender, KeyEventArgs e)
		{
			// Every key press on the token grid is marked handled.
			e.Handled = true;
		}

		private void _root_Loaded(object sender, RoutedEventArgs e)
		{
			// Typing goes straight into the search text once the window has loaded.
			GetComboBoxTextBox(comboBox: _searchComboBox).Focus();
		}

		public class RegexToken
		{
			public RegexToken(string token, string description)
			{
				Token = token;
				Description = description;
			}

			public string Token { get; private set; }
			public string Description { get; private set; }
		}
	}
}
