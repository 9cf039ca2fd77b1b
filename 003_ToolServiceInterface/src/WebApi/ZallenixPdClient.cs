using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TransducerLib.Models;

namespace ToolServiceInterface
{
    /// <summary>
    /// Client of the product-data Web API (plain REST, JSON in camelCase). The forms block on
    /// .Result on the UI thread, so every await here uses ConfigureAwait(false); otherwise the
    /// continuation would wait for the blocked UI thread. Any answer outside 2xx throws
    /// ApiException with the HTTP status.
    /// </summary>
    public class ZallenixPdClient
    {
        private static readonly JsonSerializerSettings m_JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        private readonly string m_BaseUrl;
        private readonly HttpClient m_HttpClient;

        public ZallenixPdClient(string baseUrl, HttpClient httpClient)
        {
            m_BaseUrl = baseUrl.TrimEnd('/');
            m_HttpClient = httpClient;
        }

        /// <summary>
        /// The groups the user may work with; 401 for a user the API refuses.
        /// </summary>
        public Task<ICollection<MaterialGroup>> MaterialGroupAsync(string userName)
        {
            return GetListAsync<MaterialGroup>($"api/materialgroups?userName={Uri.EscapeDataString(userName)}");
        }

        /// <summary>
        /// The materials of a group, of all groups for groupId 0; 404 for an unknown group.
        /// </summary>
        public Task<ICollection<MaterialDataset>> MaterialDatasetAsync(string userName, int groupId)
        {
            return GetListAsync<MaterialDataset>($"api/materialdatasets?userName={Uri.EscapeDataString(userName)}&groupId={groupId}");
        }

        /// <summary>
        /// The field definitions of a group; 404 when there are none.
        /// </summary>
        public Task<ICollection<ApiDataFieldDefinition>> DataFieldDefinitionAsync(string userName, int groupId)
        {
            return GetListAsync<ApiDataFieldDefinition>($"api/datafielddefinitions?userName={Uri.EscapeDataString(userName)}&groupId={groupId}");
        }

        /// <summary>
        /// The default values of a material; 404 when there are none.
        /// </summary>
        public Task<ICollection<DefaultDataValue>> DefaultDataValueAsync(string userName, string matNo)
        {
            return GetListAsync<DefaultDataValue>($"api/defaultdatavalues?userName={Uri.EscapeDataString(userName)}&matNo={Uri.EscapeDataString(matNo)}");
        }

        /// <summary>
        /// Stores a revision; 500 for an unknown MatNo, 400 for an invalid serial number.
        /// </summary>
        public async Task AssignedDataAsync(AssignedDataRevision body)
        {
            using (var content = new StringContent(JsonConvert.SerializeObject(body, m_JsonSettings), Encoding.UTF8, "application/json"))
            using (var response = await m_HttpClient.PostAsync($"{m_BaseUrl}/api/assigneddata", content).ConfigureAwait(false))
            {
                await ThrowIfNotSuccessAsync(response).ConfigureAwait(false);
            }
        }

        private async Task<ICollection<T>> GetListAsync<T>(string route)
        {
            using (var response = await m_HttpClient.GetAsync($"{m_BaseUrl}/{route}").ConfigureAwait(false))
            {
                await ThrowIfNotSuccessAsync(response).ConfigureAwait(false);
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<List<T>>(json, m_JsonSettings);
            }
        }

        private static async Task ThrowIfNotSuccessAsync(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new ApiException($"{response.RequestMessage.Method} {response.RequestMessage.RequestUri}: HTTP {(int)response.StatusCode} {response.ReasonPhrase} {text}", (int)response.StatusCode);
            }
        }
    }
}
