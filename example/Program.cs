using System;
using Resto.Front.Api.InMemory;
using Resto.Front.Api.Jalvevel;

namespace Example
{
    /// <summary>
    /// Does the host's part: sets the plugin context to the in-memory host, starts the plugin as the
    /// host does, presses its sync button and prints what the host logged and showed.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var host = new InMemoryHost().Install();
            host.UsersByPin["<plugin-user-pin>"] = new User { Name = "Plugin" };
            var drinks = new ProductGroup { Name = "Drinks" };
            var tea = new ProductGroup { Name = "Tea", Parent = drinks };
            host.ProductGroups.AddRange(new[] { drinks, tea });
            host.Products.Add(new Product { Name = "Green tea", Price = 150m, Parent = tea });
            host.Products.Add(new Product { Name = "Lemonade", Price = 200m, Description = "Home-made", Parent = drinks });
            host.Products.Add(new Product { Name = "Water", Price = 80m });
            var screen = new ViewManager();

            using (new JalvevelPlugin())
            {
                host.PressMenuButton("JalveVel: Синхронизация", screen);
            }

            host.Messages.ForEach(Console.WriteLine);
            screen.Shown.ForEach(Console.WriteLine);
        }
    }
}
