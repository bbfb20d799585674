using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;

namespace elletor.core
{
    /// <summary>
    /// The premium plans the API lists (GET products), for BecomePremiumWindow. The list fills in
    /// the background and stays empty when the API can't be reached.
    /// </summary>
    public class ProductList : ObservableCollection<Product>
    {
        public ProductList()
        {
            LoadProducts();
        }

        private async Task LoadProducts()
        {
            foreach (var product in await Api.Fetch<Product[]>("products"))
                Add(product);
        }
    }

    public class Product
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("price")]
        public double Price { get; set; }

        /// <summary>
        /// The card text, since the window's list shows each plan as its text.
        /// </summary>
        public override string ToString() => $"{Name}: R$ {Price.ToString("N2", new CultureInfo("pt-BR"))}\n{Description}";
    }
}
