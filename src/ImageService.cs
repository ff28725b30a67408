/*
 * Fetches a URL with one shared HttpClient and turns the JSON body into the requested type,
 * matching property names regardless of case.
 */
namespace LorveLin
{
    using System;
    using System.Net.Http;
    using System.Text.Json;
    using System.Threading.Tasks;

    public class ImageService
    {
        private static readonly HttpClient _httpClient = new HttpClient();

        public static async Task<T> GetImagesAsync<T>(string url)
        {
            try
            {
                var response = await _httpClient.GetAsync(url);
                response.EnsureSuccessStatusCode(); // Rzuca wyjątek, jeśli odpowiedź nie jest sukcesem

                var content = await response.Content.ReadAsStringAsync();
                return JsonSerializer.Deserialize<T>(content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch (Exception ex)
            {
                // Writes the message to the console, then rethrows the same exception so callers
                // still see the failure with its original stack.
                Console.WriteLine("Wystąpił błąd podczas pobierania JSON-a: " + ex.Message);
                throw; // Rzucamy wyjątek dalej
            }
        }
    }
}
