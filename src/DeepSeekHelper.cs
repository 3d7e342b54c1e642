using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace DSTransPlugin
{
    public class DeepSeekHelper
    {
        // 单例模式创建HttpClient实例; LLMMTService.RefreshHttpClient replaces it when the options change.
        internal static HttpClient client = new HttpClient();

        /// <summary>
        /// Any failure, including a non-success status or a reply with no choices, is thrown with its
        /// message, so it never stands in for a translation.
        /// </summary>
        public static async Task<string> CallDeepSeekAPI(
            DSMTOptions options,
            string text,
            string srcLangCode,
            string trgLangCode)
        {
            // 设置TLS 1.2协议
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // The headers go on this call's own request, not on the shared client, so calls that
            // overlap keep their own Authorization header.
            try
            {
                // 每次调用创建自己的请求
                using var request = new HttpRequestMessage(HttpMethod.Post, options.GeneralSettings.Endpoint);
                
                // 设置header
                request.Headers.Add("Authorization", $"Bearer {options.SecureSettings.ApiKey}");
                request.Headers.Add("Accept", "application/json");

                // 创建请求内容
                string sys_prompt =
                    @"你是一位资深翻译专家，请将我提供的文本翻译成<tgtLang>。如果有标签，请全部保留，不要添加未提供的标签。只回复译文本身，不要附加任何的说明或解释。";
                
                // A prompt of only whitespace counts as empty and keeps the built-in prompt; a
                // null Prompt throws here.
                if (!string.IsNullOrEmpty(options.GeneralSettings.Prompt.Trim()))
                {
                    sys_prompt = options.GeneralSettings.Prompt.Trim();
                }
                
                // The placeholders are replaced with the raw language codes.
                sys_prompt = sys_prompt.Replace("<srcLang>", srcLangCode).Replace("<tgtLang>", trgLangCode);

                var requestBody = new
                {
                    model = options.GeneralSettings.Model,
                    messages = new[]
                    {
                        new { role = "system", content = sys_prompt },
                        new { role = "user", content = text }
                    },
                    temperature = options.GeneralSettings.Temperature
                };

                // 序列化请求体
                string jsonContent = JsonConvert.SerializeObject(requestBody);
                request.Content = new StringContent(jsonContent, Encoding.UTF8, "application/json");

                // 发送请求
                using var response = await client.SendAsync(request);

                // 处理响应
                if (response.IsSuccessStatusCode)
                {
                    string responseContent = await response.Content.ReadAsStringAsync();
                    DeepSeekResponse resultModel =
                        JsonConvert.DeserializeObject<DeepSeekResponse>(responseContent);

                    // 提取响应中的文本
                    if (resultModel?.Choices?.Count > 0)
                        return resultModel.Choices[0].Message.Content;
                    else
                        throw new Exception($"API返回中没有译文: {responseContent}");
                }
                else
                {
                    throw new Exception($"API请求失败: {(int)response.StatusCode} {response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"调用API时发生错误: {ex.Message}", ex);
            }
        }
    }

    /// <summary>
    /// DeepSeek API 响应对象
    /// </summary>
    public class DeepSeekResponse
    {
        /// <summary>
        /// Properties bind by name, case-insensitively; SystemFingerprint only matches a key of the
        /// same spelling, not a snake_case one.
        /// </summary>
        public string Id { get; set; }
        public string Object { get; set; }
        public long Created { get; set; }
        public string Model { get; set; }
        public List<Choice> Choices { get; set; }
        public Usage Usage { get; set; }
        public string SystemFingerprint { get; set; }

        public override string ToString()
        {
            return $"DeepSeekResponse(Id={Id}, Object={Object}, Created={Created}, Model={Model}, Choices={string.Join(", ", Choices)}, Usage={Usage}, SystemFingerprint={SystemFingerprint})";
        }
    }

    public class Choice
    {
        public int Index { get; set; }
        public Message Message { get; set; }

        public override string ToString()
        {
            return $"Choice(Index={Index}, Message={Message})";
        }
    }

    public class Message
    {
        public string Role { get; set; }
        public string Content { get; set; }
    }

    public class Usage
    {
        public int PromptTokens { get; set; }
        public int CompletionTokens { get; set; }
        public int TotalTokens { get; set; }
    }
}
