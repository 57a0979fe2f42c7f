/*
 * Shows stored log entries in a list and lets the user post them to a web API or delete them. The
 * constructor builds the endpoint URL. Each time the page appears, GetData reloads the entries
 * into the list field, which is both the ListView source and the collection that SendToServer
 * serializes as JSON.
 */
using Zalmezo.Mobile.Helper;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace Zalmezo.Mobile.Authorizations
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogPage : BasePage
    {
        /// <summary>
        /// Starts empty, so SendToServer posts nothing until GetData has replaced it.
        /// </summary>
        List<ZalmezoLogs> list;

        public LogPage()
        {
            InitializeComponent();

            className = ZalmezoUtils.GetTypeName(typeof(LogPage));

            webApiUrl = ZalmezoUrlUtils.BuildUrlApi(baseUrl, ZalmezoConsts.ZalmezoController_Kbs_EventLogs, "InsertListLog");

            list = new List<ZalmezoLogs>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so the entries are reloaded each time. GetData is async
            // void, so OnAppearing returns before the data arrives.
            GetData();
        }

        async void GetData()
        {
            try
            {
                // If loading fails, a long alert shows the full exception text and list keeps its
                // previous contents.
                list = await App.ZalmezoLogsService.GetLogsAsync();

                listView.ItemsSource = list;
            }
            catch (Exception e)
            {
                ResourceManager.LongAlert(e.ToString());
            }
        }

        async void SendToServer(object sender, EventArgs e)
        {
            try
            {
                // For a null or empty list, no request is sent and no alert is shown.
                if (list != null && list.Count > 0)
                {
                    var content = new StringContent(JsonConvert.SerializeObject(list), Encoding.UTF8, "application/json");

                    var request = new HttpRequestMessage()
                    {
                        Method = HttpMethod.Post,
                        RequestUri = new Uri(webApiUrl),
                        Content = content
                    };

                    var headers = ZalmezoUtils.GetHeaders(versionClient);
                    if (headers != null && headers.Count > 0)
                    {
                        foreach (var header in headers)
                        {
                            request.Headers.Add(header.Key, header.Value);
                        }
                    }

                    var response = await httpClient.SendAsync(request);

                    // Any non-success status shows "Ko". The response body is not read, and the
                    // local entries are kept either way.
                    if (response.IsSuccessStatusCode)
                    {
                        ResourceManager.ShortAlert("Ok");
                    }
                    else
                        ResourceManager.ShortAlert("Ko");
                }
            }
            catch (Exception ex)
            {
                ResourceManager.LongAlert(ex.ToString());
            }
        }

        async void ClearLog(object sender, EventArgs e)
        {
            // Only the stored entries are deleted. The list field and listView keep showing the
            // old entries until GetData runs again.
            await App.ZalmezoLogsService.DeleteLogsAsync();
        }
    }
}
