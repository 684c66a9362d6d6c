/*
 * Checks how the search list grows and shrinks: the add buttons create rows of the right type in
 * the Waiting state, and both the delete button and the row context menu remove the selected rows.
 * Each test builds a fresh SearchForm through Ui.Run and reads the rows from the grid's
 * BindingList. Where Mono's grid does not raise events on its own, the test raises them by
 * reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using niconicoSeigaGetter;
using Xunit;

namespace niconicoSeigaGetter.Tests
{
    public class SearchListTests
    {
        [Fact]
        public void AddButtonsAddARowOfTheirTypeAndIgnoreAnEmptyBox()
        {
            Ui.Run(form =>
            {
                Ui.Add(form, "猫", SearchType.Keyword);
                Ui.Add(form, "海", SearchType.Tag);
                // The add button's label follows the radio button, so after a tag is added it
                // reads 検索タグ追加.
                Assert.Equal("検索タグ追加", Ui.Find<Button>(form, "buttonAddSearchWord").Text);
                Ui.Add(form, "2000001", SearchType.IllustratorList);
                // Empty boxes must add no row, for both the keyword box and the illustrator box;
                // the assertion below sees exactly three rows.
                Ui.Add(form, "", SearchType.Keyword);
                Ui.Add(form, "", SearchType.IllustratorList);

                Assert.Equal(new[] { "猫:キーワード", "海:タグ", "2000001:絵師" }, Ui.Rows(form).Select(row => row.SearchWord + ":" + row.Type));
                Assert.All(Ui.Rows(form), row => Assert.Equal((int)SearchWordInfo.ProcessingState.Waiting, row.State));
            });
        }

        [Fact]
        public void DeleteButtonAndContextMenuRemoveTheSelectedRows()
        {
            Ui.Run(form =>
            {
                foreach (string word in new[] { "a", "b", "c" })
                {
                    Ui.Add(form, word, SearchType.Keyword);
                }
                DataGridView grid = Ui.Find<DataGridView>(form, "dataGridView1");
                grid.ClearSelection();
                grid.Rows[1].Selected = true;
                Ui.Click(form, "buttonDeleteList");
                Assert.Equal(new[] { "a", "c" }, Ui.Rows(form).Select(row => row.SearchWord));
                // Checks the grid as well as the list, so the bound view has to drop the row too,
                // not just the data source.
                Assert.Equal(2, grid.Rows.Count);

                // A right click asks the grid for the row's menu, and clicking 削除 clicks the menu.
                // Mono's grid never asks by itself, so the test raises both events.
                grid.ClearSelection();
                grid.Rows[0].Selected = true;
                // Passes NonPublic as well as Public, so the event args are created whether or not
                // their constructor is public; the 0 is the row index.
                DataGridViewRowContextMenuStripNeededEventArgs args = (DataGridViewRowContextMenuStripNeededEventArgs)Activator.CreateInstance(
                    typeof(DataGridViewRowContextMenuStripNeededEventArgs), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { 0 }, null);
                Raise(grid, "OnRowContextMenuStripNeeded", args);
                Assert.Equal("削除", args.ContextMenuStrip.Items[0].Text);
                Raise(args.ContextMenuStrip, "OnClick", EventArgs.Empty);
                // Row 0 was "a" after the first delete, so only "c" is left.
                Assert.Equal(new[] { "c" }, Ui.Rows(form).Select(row => row.SearchWord));
            });
        }

        /// <summary>
        /// Calls a protected On... method by name on the control's runtime type; GetMethod returns
        /// null, and Invoke then throws, if no such method is found.
        /// </summary>
        private static void Raise(Control control, string method, EventArgs args)
        {
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args });
        }
    }
}
