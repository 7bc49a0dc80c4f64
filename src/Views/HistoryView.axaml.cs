/*
 * Shows history records in pages of twenty (PageSize), reloading through LoadAsync when the view
 * is attached, a filter is applied or changed, the page moves, or the filters are reset. Every
 * filter action returns to page one, while Previous and Next stay within 1 to _pages. Day groups
 * take their keys and labels from parsed timestamps, and the day-group template passes this view
 * down so that each row is built by it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using SelneVo.Suki.Models;
using SelneVo.Suki.Services;

namespace SelneVo.Suki.Views
{
    public partial class HistoryView : UserControl
    {
        private const int PageSize = 20;
        private int _page = 1;
        private int _pages = 1;
        private readonly bool _ready;

        public HistoryView()
        {
            InitializeLayout();
            // Set only after the layout is built, so Filter_Changed ignores any selection events
            // raised while the controls are being set up.
            _ready = true;
            AttachedToVisualTree += async (_, _) => await LoadAsync();
        }

        private async void Filter_Click(object sender, RoutedEventArgs e)
        {
            _page = 1;
            await LoadAsync();
        }

        private async void Filter_Changed(object? sender, SelectionChangedEventArgs e)
        {
            if (!_ready)
                return;

            _page = 1;
            await LoadAsync();
        }

        private async void Previous_Click(object sender, RoutedEventArgs e)
        {
            if (_page <= 1) return;
            _page--;
            await LoadAsync();
        }

        private async void Next_Click(object sender, RoutedEventArgs e)
        {
            // _pages is the upper bound, so Next does nothing on the last page.
            if (_page >= _pages) return;
            _page++;
            await LoadAsync();
        }

        private async void Reset_Click(object sender, RoutedEventArgs e)
        {
            SymbolBox.Text = "";
            ReasonBox.SelectedIndex = 0;
            FromDate.SelectedDate = null;
            ToDate.SelectedDate = null;
            _page = 1;
            await LoadAsync();
        }

        private static object BuildAssetBackground(IServiceProvider? _) => new AssetBackgroundConverter();

        private static object BuildAssetForeground(IServiceProvider? _) => new AssetForegroundConverter();

        /// <summary>
        /// The day-group template. Its rows are built by this view (they read its converter
        /// resources), so the view is handed down as the template's service.
        /// </summary>
        private object BuildHistoryGroupTemplate(IServiceProvider _)
        {
            var services = new System.ComponentModel.Design.ServiceContainer();
            // Registering the view under its own type is what lets HistoryTemplates.BuildRow get
            // it back from the provider.
            services.AddService(typeof(HistoryView), this);
            return new Avalonia.Controls.Templates.TemplateResult<Control>(HistoryTemplates.BuildDayGroup(services), new NameScope());
        }

        private partial class HistoryTemplates
        {
            public static Control BuildRow(IServiceProvider serviceProvider)
                => ((HistoryView)serviceProvider.GetService(typeof(HistoryView))!).BuildHistoryRow();
        }

        /// <summary>
        /// A parsable timestamp becomes its year-month-day string, so records from the same day
        /// share one key. Null or unparsable input gets a single fixed fallback label.
        /// </summary>
        private static string DayKey(string? value)
            => DateTime.TryParse(value, out var t) ? t.ToString("yyyy-MM-dd") : "未知日期";

        private static string FormatDay(string value)
        {
            if (!DateTime.TryParse(value, out var t)) return value;
            // Today and yesterday get a relative prefix plus month and day. Other days show the
            // full date.
            return t.Date == DateTime.Today ? $"今天 · {t:MM月dd日}" : t.Date == DateTime.Today.AddDays(-1) ? $"昨天 · {t:MM月dd日}" : t.ToString("yyyy年MM月dd日");
        }
    }
}
