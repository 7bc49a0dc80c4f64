/*
 * Headless Avalonia tests that log in as the administrator, open the trades and license-payments
 * pages through the admin shell, and check their lists, counts and CSV export against
 * TestApp.Store. OpenAsync logs in, navigates the shell by tag and takes the page out of the
 * shell's PageHost content control. ButtonOf finds a button by its exact caption among the page's
 * logical descendants. Each step that starts a load waits with Ui.WaitUntil on a text or item
 * source before asserting, because the pages fill themselves asynchronously.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using SelneVo.Suki.Models;
using SelneVo.Suki.Views;
using StandIn;

namespace SelneVo.Suki.Tests;

public class AdminRecordsTests
{
    /// <summary>
    /// The cast to T throws at once if the tag opens a different page type, so a wrong tag fails
    /// here rather than in a later assertion.
    /// </summary>
    private static async Task<(AdminShellView Shell, T Page)> OpenAsync<T>(string tag) where T : Control
    {
        var shell = (AdminShellView)(await Ui.LoginAsync("admin", "admin123")).Content!;
        shell.NavigateTo(tag);
        return (shell, (T)shell.Get<ContentControl>("PageHost").Content!);
    }

    /// <summary>
    /// First throws when no button carries exactly this caption, so a renamed button fails the test
    /// at the lookup.
    /// </summary>
    private static Button ButtonOf(Control page, string text) => page.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Content, text));

    [AvaloniaFact]
    public async Task Trades_narrow_by_side_and_date_and_the_export_holds_the_filtered_rows()
    {
        var (_, page) = await OpenAsync<AdminTradesView>("trades");
        var total = Ui.Find<TextBlock>(page, "TotalText");
        // Waiting for the full store count makes sure the first, unfiltered load has finished
        // before the filters are changed.
        await Ui.WaitUntil(() => total.Text == $"共 {TestApp.Store.Trades.Count} 条交易流水");

        var today = DateTime.Today.ToString("yyyy-MM-dd");
        // Index 2 of SideBox is taken as the sell side; the expected list below filters on "sell",
        // so reordering the box's items breaks the comparison.
        Ui.Find<ComboBox>(page, "SideBox").SelectedIndex = 2;
        Ui.Find<TextBox>(page, "DateFromBox").Text = today;
        Ui.Find<TextBox>(page, "DateToBox").Text = today;
        Ui.Click(ButtonOf(page, "查询"));
        // The expected ids apply the same two conditions to the store: side "sell" and a trade
        // date of today.
        var expected = TestApp.Store.Trades.Where(t => t.Side == "sell" && t.At.Date == DateTime.Today).Select(t => t.Id).ToList();
        await Ui.WaitUntil(() => total.Text == $"共 {expected.Count} 条交易流水");
        var items = Ui.Find<ItemsControl>(page, "TradeItems").ItemsSource!.Cast<AdminTradeItem>().ToList();
        // Both sequences are sorted, so the order in which the page lists the trades does not
        // matter.
        Assert.Equal(expected.OrderBy(id => id), items.Select(i => i.Id).OrderBy(id => id));

        var home = Environment.GetEnvironmentVariable("HOME");
        // HOME is pointed at a new, empty temporary directory for the export; the finally block
        // puts the old value back even when an assertion throws.
        Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory().FullName);
        try
        {
            Ui.Click(ButtonOf(page, "导出 CSV"));
            // On success the total line is replaced by the prefix followed by the written file's
            // path, which the slice after the prefix recovers.
            await Ui.WaitUntil(() => total.Text!.StartsWith("已导出："));
            // Skips the header row and reads the first CSV column as the id; parsing then printing
            // it normalizes text such as "007" to "7" before comparing.
            var rows = File.ReadAllLines(total.Text!["已导出：".Length..]).Skip(1).Select(l => int.Parse(l.Split(',')[0]).ToString()).ToList();
            Assert.Equal(expected.Select(id => id.ToString()).OrderBy(id => id), rows.OrderBy(id => id));

            // A refused export shows the service's message and writes no file.
            var downloads = Path.GetDirectoryName(total.Text!["已导出：".Length..])!;
            // Month 13 makes the date invalid, so the export request is refused and the service's
            // format message lands in ErrorText.
            Ui.Find<TextBox>(page, "DateFromBox").Text = "2026-13-45";
            Ui.Click(ButtonOf(page, "导出 CSV"));
            await Ui.WaitUntil(() => Ui.Find<TextBlock>(page, "ErrorText").Text == "日期格式应为 YYYY-MM-DD");
            // The download folder still holds only the first export, so the refused one wrote
            // nothing.
            Assert.Single(Directory.GetFiles(downloads));
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }

    [AvaloniaFact]
    public async Task Payments_summary_and_status_filter_come_from_the_orders_and_a_second_show_loads_again()
    {
        var (shell, page) = await OpenAsync<AdminLicensePaymentsView>("payments");
        // ReviewText reaching "1" marks the end of the first load.
        await Ui.WaitUntil(() => Ui.Find<TextBlock>(page, "ReviewText").Text == "1");
        // Order 3 is still "pending" in the store, but its time has run out.
        Assert.Equal("1", Ui.Find<TextBlock>(page, "PendingText").Text);
        Assert.Equal("1", Ui.Find<TextBlock>(page, "ExpiredText").Text);

        // Index 5 of StatusSelector is taken as the expired filter; the wait requires every listed
        // order to be expired.
        Ui.Find<ComboBox>(page, "StatusSelector").SelectedIndex = 5;
        var orders = Ui.Find<ItemsControl>(page, "OrderItems");
        // The type pattern fails while ItemsSource is null, so the wait keeps polling; an empty
        // list would satisfy All, which the Assert.Single below rules out.
        await Ui.WaitUntil(() => orders.ItemsSource is IEnumerable<AdminLicensePaymentItem> list && list.All(o => o.Status == "expired"));
        Assert.Equal("LP20261201003", Assert.Single((IEnumerable<AdminLicensePaymentItem>)orders.ItemsSource!).OrderNo);

        shell.NavigateTo("overview");
        // An order in "review" is added while another page is shown, so only a reload on the next
        // show can raise the count.
        TestApp.Store.LicenseOrders.Add(new LicenseOrderRec { Id = 9, OrderNo = "LP9", UserId = 2, PayableAmount = "1.00", Status = "review", CreatedAt = "2026-01-01T00:00:00" });
        shell.NavigateTo("payments");
        // The same page instance from the first visit is watched, so the shell shows that instance
        // again and it loads anew, taking the review count from 1 to 2.
        await Ui.WaitUntil(() => Ui.Find<TextBlock>(page, "ReviewText").Text == "2");
    }
}
