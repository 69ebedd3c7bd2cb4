/*
 * Sets up a chart page in code: it creates the chart view model, styles the series and both axes,
 * splits each X axis label over two lines and binds only the chart to the view model. The reload
 * button empties the chart container.
 */
using System;
using Core.Utility.ViewModels;
using Xamarin.Forms;

namespace Core.Utility.Pages
{
    public partial class SyncFusionChartPage : ContentPage
    {

        SyncFusionChartViewModel vm;

        public SyncFusionChartPage()
        {
            InitializeComponent();
            vm = new SyncFusionChartViewModel();
            dataSeries.Color = GTColor.getLannelorBaseColor();
            xAxis.ShowMinorGridLines = false;
            xAxis.ShowMajorGridLines = false;
            xAxis.LabelCreated += (sender, e) => {
                // Splits the label on '/' and joins the first two parts with a line break, so
                // 12/31 shows as 12 above 31. Any further parts are dropped; a label without '/'
                // stays as it is.
                string[] label = e.LabelContent.Split('/');
                string labelContent = label.Length > 1 ? label[0] + '\n' + label[1] : label[0];
                e.LabelContent = labelContent;
            };

            xAxis.LabelStyle.TextColor = GTColor.getSubTitleTextColor();
            xAxis.LabelStyle.Font = Font.SystemFontOfSize(13, FontAttributes.Bold);
            yAxis.LabelStyle.Font = Font.SystemFontOfSize(10);
            yAxis.LabelStyle.TextColor = GTColor.getSubTitleTextColor();
            myChart.BindingContext = vm;

            btnReloadChart.Clicked += BtnReloadChart_Clicked;
        }

        void BtnReloadChart_Clicked(object sender, System.EventArgs e)
        {
            
            this.layoutChartContainer.Children.Clear();

            DateTime current = DateTimeTool.GetLocalDateTime().AddDays(-1);
        }
    }
}
