/*
 * End-to-end tests for the recipe book, driven through a HostSession that runs text commands
 * ("menu", "row", "tap", "type", "action", "answer") and returns the screen as text. Each test
 * logs in to a fresh session. It steers the app through these commands and then checks three
 * things: the screen text, the view models reached on the main thread, and the shared server data
 * in TestApp.Server.Data. Tests that edit first build a private folder with Kitchen() before
 * logging in, so the session loads it. Helpers locate buttons, entries and list rows by parsing
 * the screen text with regular expressions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BraneTro.Host;
using BraneTro.Models.Response;
using BraneTro.ViewModels;
using BraneTro.Views;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using Xunit;
using S = BraneTro.Server;
using Routing = BraneTro.Service.Routing;

namespace BraneTro.Tests
{
    /// <summary>
    /// The recipe book (a LORRIRIA tablet screen): browsing, a recipe's detail, ingredients and
    /// costing, saving, and the recipe picker from each place that opens it. Tests that change a
    /// recipe make one of their own in a folder of their own; the seed recipes are only read.
    /// </summary>
    public class RecipeLorririaTests
    {
        /// <summary>
        /// The server's data is shared by every test and session, so each write here takes a lock
        /// on Data.Recipes, the same object the tests lock before changing any of its lists.
        /// </summary>
        static S.ServerData Data => TestApp.Server.Data;
        /// <summary>
        /// Seed for Kitchen ids; each call reserves a block of ten with Interlocked.Add, so tests
        /// running in parallel never share ids.
        /// </summary>
        static int _lastId = 9000;

        /// <summary>
        /// Formats with the current culture's currency pattern, the same "C" format the expected
        /// screen text is compared against.
        /// </summary>
        static string Money(double value) => string.Format("{0:C}", value);

        /// <summary>
        /// Logs in to a fresh session. Toaster keeps its queue in static fields, and a session that
        /// closes while a toast is on screen leaves it busy for good (its timer's continuation is
        /// dropped with the session), so it is reset here as a new start of the app would find it.
        /// </summary>
        static Task<HostSession> LoggedIn()
        {
            // Both fields are looked up by name. If either is renamed, GetField returns null and
            // the next call throws a NullReferenceException.
            const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
            typeof(Toaster).GetField("IsBusy", statics).SetValue(null, false);
            var queue = typeof(Toaster).GetField("ToastQueue", statics).GetValue(null);
            queue.GetType().GetMethod("Clear").Invoke(queue, null);
            return TestApp.LoggedIn();
        }

        /// <summary>Waits for a toast: the app shows one at a time, two seconds apart.</summary>
        static async Task<bool> Toasted(HostSession app, string type, string text)
        {
            // Polls 80 times at 100 ms, up to 8 seconds. With toasts two seconds apart, that
            // leaves room for about three queued toasts ahead of the one wanted.
            for (var waited = 0; waited < 8000; waited += 100)
            {
                // Matches on both type and text, so a toast with the same text but a different
                // type does not count.
                if (app.Toasts.Any(t => t.Type == type && t.Description == text)) return true;
                await Task.Delay(100);
            }
            return false;
        }

        /// <summary>A root folder of its own (listed after the seed's) holding a salmon dish (salmon, parsley, Tomato Sauce) and a herb salt.</summary>
        static (S.RecipeFolder Folder, S.Recipe Dish, S.Recipe Salt) Kitchen()
        {
            // The first call gives 9010: folder 9010, dish 9011 and salt 9012.
            var id = Interlocked.Add(ref _lastId, 10);
            // ParentFolderId 0 makes it a root folder. The id in the name keeps each test's folder
            // distinct on the browsing screen.
            var folder = new S.RecipeFolder { RecipeFolderId = id, ParentFolderId = 0, FolderName = $"Test kitchen {id}" };
            var dish = new S.Recipe
            {
                RecipeId = id + 1, RecipeFolderId = id, RecipeName = $"Salmon {id}", MenuDescription = "Test dish", RecipeDate = "1/07/2024",
                DifficultyRating = 2, NoOfPortion = 1, PortionSize = 1, RecipeUnitOfMeasurementId = 5, CostChefPerHour = 36, MenuSellingPrice = 34,
                TimeTaken = 15, CustomFoodCostPercentageLimit = 32, CustomFoodCostPercentageLimitWithLabour = 40,
            };
            var salt = new S.Recipe
            {
                RecipeId = id + 2, RecipeFolderId = id, RecipeName = $"Herb Salt {id}", RecipeDate = "1/07/2024", NoOfPortion = 4, PortionSize = 10,
                RecipeUnitOfMeasurementId = 2, CostChefPerHour = 30, TimeTaken = 8,
            };
            // All four lists are filled under one lock, so a session that is loading never sees
            // the recipes without their lines.
            lock (Data.Recipes)
            {
                Data.RecipeFolders.Add(folder);
                Data.Recipes.Add(dish);
                Data.Recipes.Add(salt);
                // NewRecipeLineId gives each stock and sub-recipe line its own id. The dish's two
                // stock lines come first, in this order, which the tests read as rows 1 and 2.
                Data.RecipeStockLines.Add(new S.RecipeStockLine { RecipeDetailId = Data.NewRecipeLineId(), RecipeId = dish.RecipeId, StockSupplierId = 4, PortionWeight = 180, UnitOfMeasurementId = 2, StockWastage = 3, CostPerUnit = 32, IngredientDescription = "Salmon Fillet, Atlantic" });
                Data.RecipeStockLines.Add(new S.RecipeStockLine { RecipeDetailId = Data.NewRecipeLineId(), RecipeId = dish.RecipeId, StockSupplierId = 3, PortionWeight = 1, UnitOfMeasurementId = 5, StockWastage = 10, CostPerUnit = 2.2, IngredientDescription = "Parsley, Flat-leaf (bunch)" });
                // A sub-recipe line pointing at the seed recipe with id 101, described as Tomato
                // Sauce; the ingredient tests later delete it and expect 101 in
                // RemovedIngredientsFromRecipe.
                Data.RecipeSubLines.Add(new S.RecipeSubLine { RecipeAsIngredientId = Data.NewRecipeLineId(), RecipeId = dish.RecipeId, RecipeUsedId = 101, PortionWeight = 125, UnitOfMeasurementId = 2, IngredientDescription = "Tomato Sauce" });
                // The salt's only line; the calculator test later sets its unit to 0 to reach the
                // missing-unit warning.
                Data.RecipeStockLines.Add(new S.RecipeStockLine { RecipeDetailId = Data.NewRecipeLineId(), RecipeId = salt.RecipeId, StockSupplierId = 3, PortionWeight = 2, UnitOfMeasurementId = 5, StockWastage = 10, CostPerUnit = 2.2, IngredientDescription = "Parsley, Flat-leaf (bunch)" });
            }
            return (folder, dish, salt);
        }

        /// <summary>Opens a recipe the way a user does: the menu, its folders, the recipe and Open.</summary>
        static string Open(HostSession app, params string[] path)
        {
            // Always starts from the menu, so this works from any page the session is on. Each
            // path name then taps a row in the next column.
            app.Run("menu \"Recipe Book\"");
            foreach (var name in path)
                app.Run($"row \"{name}\"");
            // Returns the screen text after the recipe book opens, which callers parse for rows
            // and labels.
            return app.Run("tap Open");
        }

        /// <summary>
        /// Assert.IsType fails the test if the current page is not a RecipeBook and otherwise
        /// returns it typed.
        /// </summary>
        static RecipeBook Book(HostSession app) => Assert.IsType<RecipeBook>(app.CurrentPage);

        /// <summary>
        /// The tab views are read on the main thread because they belong to the UI.
        /// </summary>
        static RecipeIngredientViewModel Ingredients(HostSession app) =>
            app.OnMainThread(() => Book(app).FindByName<RecipeIngredient>("IngredientTab").VM);

        static RecipeCostingViewModel Costing(HostSession app) =>
            app.OnMainThread(() => Book(app).FindByName<RecipeCosting>("CostingTab").VM);

        /// <summary>Taps the last button on the screen with exactly this text (keypad keys are numbers the host reads as view numbers).</summary>
        static string Key(HostSession app, string text)
        {
            // The pattern anchors on whole lines with Multiline, allows a trailing \r, and escapes
            // the text, so "." or "C" match only a button with exactly that text.
            var keys = Regex.Matches(app.Screen, $@"^#(\d+) \[Button\] {Regex.Escape(text)}\r?$", RegexOptions.Multiline);
            Assert.NotEmpty(keys);
            // keys[^1] picks the last match, the keypad drawn after any other button with the same
            // text. The tap goes by view number, "#n", because a bare digit would be read as one.
            return app.Run($"tap #{keys[^1].Groups[1].Value}");
        }

        /// <summary>Taps a stock in the stock list, found among all stocks through its search.</summary>
        static string TapStock(HostSession app, string description)
        {
            // Switching the supplier picker to "All stocks" first lets the search find a stock
            // from any supplier.
            app.Run("pick SupplierPicker \"All stocks\"");
            app.Run($"type SearchDescription {description}");
            app.Run("tap Search");
            // The row name is passed unquoted, so only single-word descriptions such as "Tomatoes"
            // or "Parsley" work here.
            return app.Run($"row {description}");
        }

        static string Keys(HostSession app, params string[] keys)
        {
            foreach (var key in keys) Key(app, key);
            return app.Screen;
        }

        /// <summary>Taps the calculator field whose caption is given (a clear button laid over it).</summary>
        static string Field(HostSession app, string caption)
        {
            // The caption's last occurrence is used because the calculator is drawn after the rest
            // of the screen. The first text-less button from there is the clear button laid over
            // that field.
            var lines = app.Screen.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            var at = lines.FindLastIndex(l => Regex.IsMatch(l, $@"^#\d+ \[Label\] {Regex.Escape(caption)}$"));
            var button = lines.Skip(at).First(l => Regex.IsMatch(l, @"^#\d+ \[Button\]$"));
            return app.Run($"tap {button.Split(' ')[0]}");
        }

        /// <summary>The number of the first entry after the label with this text.</summary>
        static string EntryAfter(HostSession app, string text)
        {
            // Unlike Field, this takes the first label with the text. It then returns the "#n" of
            // the first entry below it, ready for a "type" command.
            var lines = app.Screen.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            var at = lines.FindIndex(l => Regex.IsMatch(l, $@"^#\d+ \[Label\] {Regex.Escape(text)}$"));
            return lines.Skip(at).First(l => l.Contains("[Entry]")).Split(' ')[0];
        }

        /// <summary>The texts of the recipe picker's rows, top to bottom.</summary>
        static List<string> TreeRows(HostSession app) =>
            app.OnMainThread(() => Assert.IsType<NativeRecipeTree>(app.CurrentPage).FindByName<StackLayout>("TheStack").Children
                .OfType<RecipeTemplate>().Select(r => r.label.Text).ToList());

        /// <summary>
        /// Captures the indented, numbered lines that follow the list's header. Each is reduced to
        /// its text: "    1. Fish Stock" becomes "Fish Stock". A list with no rows gives an empty
        /// list.
        /// </summary>
        static List<string> Rows(string screen, string list) =>
            Regex.Match(screen, $@"\[List Name=""{list}""\][^\n]*\n((?:    \d+\..*\n?)*)").Groups[1].Value
                .Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(r => Regex.Replace(r.TrimEnd('\r'), @"^\s+\d+\. ", "")).ToList();

        [LorririaFact]
        public async Task Menu_OpensTheRecipeFoldersWhenNoRecipeIsChosen()
        {
            await using var app = await LoggedIn();

            // The menu is used with no recipe chosen, so it lands on the folder browser rather
            // than a book.
            var screen = app.Run("menu \"Recipe Book\"");

            Assert.IsType<RecipeBrowsing>(app.CurrentPage);
            // A stack of one means the browser replaced the root page instead of being pushed on
            // top of another.
            Assert.Equal(1, app.OnMainThread(() => Routing.NavPage.Navigation.NavigationStack.Count));
            Assert.Contains("1. Desserts", screen);
            // Checks that the seed's root folders appear in name order.
            Assert.True(screen.IndexOf("Desserts") < screen.IndexOf("Mains") && screen.IndexOf("Mains") < screen.IndexOf("Sauces & Stocks"));
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Browse_AFolderOpensInTheNextColumn_AndOpenShowsTheChosenRecipe()
        {
            await using var app = await LoggedIn();
            app.Run("menu \"Recipe Book\"");

            app.Run("row Mains");
            var screen = app.Run("row Seafood");
            // Opening Mains then Seafood fills a third column with Seafood's recipes.
            Assert.Matches(@"#3 \[List\] 2 rows\s+1\. Prawn Linguine\s+2\. Salmon with Tomato Sauce", screen);

            screen = app.Run("row \"Sauces & Stocks\"");
            // Choosing a root folder again refills the second column, and the third column is gone
            // because its folder is no longer shown.
            Assert.Matches(@"#2 \[List\] 3 rows\s+1\. Fish Stock\s+2\. Herb Butter\s+3\. Tomato Sauce", screen);
            Assert.DoesNotContain("#3 [List]", screen);

            app.Run("row \"Herb Butter\"");
            screen = app.Run("tap Open");

            Assert.Equal("Herb Butter", Book(app).Title);
            // The ingredient row shows description, quantity and pack size, separated by " | ".
            Assert.Contains("Butter, Unsalted | 250 g | 250 g", screen);
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Detail_ShowsThePhotoNameDateStarsDescription_AndTheMethodAndHintsPages()
        {
            await using var app = await LoggedIn();

            var screen = Open(app, "Mains", "Seafood", "Salmon with Tomato Sauce");

            Assert.Contains("[Label] Salmon with Tomato Sauce", screen);
            Assert.Contains("[Label] 21/06/2023", screen);
            Assert.Contains("[Label] Pan-seared Atlantic salmon on tomato sauce.", screen);
            // Five rating images split three green and two grey.
            Assert.Equal(3, Regex.Matches(screen, @"\[Image\] Icons/Rating/star_green").Count);
            Assert.Equal(2, Regex.Matches(screen, @"\[Image\] Icons/Rating/star_grey").Count);
            Assert.Contains("[Image] (StreamImageSource)", screen);

            var detail = app.OnMainThread(() => Book(app).FindByName<RecipeDetail>("DetailTab"));
            // The image source is read from the detail view model so its stream can be opened
            // directly.
            var photo = app.OnMainThread(() => ((RecipeDetailViewModel)detail.BindingContext).Image as StreamImageSource);
            // Each read of the photo, as on a redisplay, gives the whole image.
            foreach (var read in new[] { 1, 2 })
            using (var stream = await photo.Stream(CancellationToken.None))
            using (var bytes = new MemoryStream())
            {
                // Each pass opens a new stream and compares the whole content to media 1's decoded
                // Base64. A source that returned an already-read stream would fail the second
                // pass.
                await stream.CopyToAsync(bytes);
                Assert.Equal(Convert.FromBase64String(Data.Medias.Single(m => m.MediaId == 1).Base64), bytes.ToArray());
            }

            // In a Grid, later children draw on top, so the page that tapping brings forward is
            // expected to be PageContainer's last child.
            app.Run("tap Method");
            var (top, method, hints) = app.OnMainThread(() =>
            {
                var vm = (RecipeDetailViewModel)detail.BindingContext;
                return (detail.FindByName<Grid>("PageContainer").Children.Last(), vm.MethodsSource.Html, vm.HintsSource.Html);
            });
            Assert.Same(app.OnMainThread(() => detail.FindByName<WebView>("MethodPage")), top);
            Assert.Contains("<li>Pat the salmon dry and season with salt.</li>", method);
            Assert.Contains("<p>Take the salmon out of the fridge <b>10 minutes</b> before cooking.</p>", hints);
            app.Run("tap Hints");
            Assert.Same(app.OnMainThread(() => detail.FindByName<WebView>("HintPage")), app.OnMainThread(() => detail.FindByName<Grid>("PageContainer").Children.Last()));
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Ingredients_AddStockSkipsADuplicateAndBringsBackARemovedLine_AddRecipeAndDelete()
        {
            // The kitchen is built before logging in so the new session loads it along with the
            // seed.
            var (folder, dish, salt) = Kitchen();
            await using var app = await LoggedIn();

            var screen = Open(app, folder.FolderName, dish.RecipeName);
            // Only the first three columns are compared, since the cost columns depend on stock
            // prices.
            Assert.Equal(new[] { "Salmon Fillet, Atlantic | 180 g | 1 kg", "Parsley, Flat-leaf (bunch) | 1 ea | 1 ea" },
                Rows(screen, "IngredientList").Select(r => string.Join(" | ", r.Split(" | ").Take(3))));
            Assert.StartsWith("Tomato Sauce | 125 g | 250 g | ", Rows(screen, "RecipeList").Single());

            app.Run("tap \"Add Stock\"");
            Assert.IsType<StockList>(app.CurrentPage);
            TapStock(app, "Tomatoes");
            app.Run("tap \"Add Stock\"");
            screen = TapStock(app, "Tomatoes");
            // Adding the same stock a second time leaves a single Tomatoes row.
            Assert.Equal(1, Rows(screen, "IngredientList").Count(r => r.StartsWith("Tomatoes, Roma | ")));

            // Held so the check after re-adding parsley can confirm the very same line object came
            // back.
            var parsley = Ingredients(app).Ingredients[1];
            // Deleting then re-adding the same stock puts the original line back. It stays out of
            // both the added and removed lists, as the asserts below check.
            screen = app.Run("action IngredientList 2 Delete");
            Assert.DoesNotContain("Parsley", string.Join("\n", Rows(screen, "IngredientList")));
            app.Run("tap \"Add Stock\"");
            screen = TapStock(app, "Parsley");
            Assert.Contains("Parsley, Flat-leaf (bunch) | 1 ea | 1 ea | ", screen);

            app.Run("tap Recipes");
            app.Run("tap \"Add Recipe\"");
            // The picker opens at the root, so the private folder is opened before its salt recipe
            // is chosen.
            app.Run($"tap \"{folder.FolderName}\"");
            app.Run($"tap \"{salt.RecipeName}\"");
            app.Run("tap Select");
            // Row 1 of RecipeList is the original Tomato Sauce line, so this delete records 101 as
            // a removed sub-recipe.
            screen = app.Run("action RecipeList 1 Delete");

            // The salt appears at 10 g, the salt recipe's portion size.
            Assert.Equal(new[] { $"{salt.RecipeName} | 10 g | 10 g" }, Rows(screen, "RecipeList").Select(r => string.Join(" | ", r.Split(" | ").Take(3))));
            var vm = Ingredients(app);
            Assert.Same(parsley, vm.Ingredients.Last());
            Assert.Empty(vm.RemovedIngredients);
            Assert.Equal(new[] { "Tomatoes, Roma" }, vm.AddedIngredients.Select(i => i.StockDesc));
            Assert.Equal(new[] { salt.RecipeId }, vm.AddedIngredientsFromRecipe.Select(i => i.RecipeUsedId));
            Assert.Equal(new[] { 101 }, vm.RemovedIngredientsFromRecipe.Select(i => i.RecipeUsedId));
            Assert.Contains($"{salt.RecipeName} | 10 g | 10 g | {Money(Data.CostsOf(salt).CostPerPortion)} | ", screen);
            // The costing's total is the sum of every stock line's CostPerQty plus the salt's cost
            // per portion, as the server computes it, compared to six decimal places.
            Assert.Equal(vm.Ingredients.Sum(i => i.CostPerQty) + Data.CostsOf(salt).CostPerPortion, Costing(app).TotalCost, 6);
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Calculator_SetsPortionUnitCostAndWastage_PreviousNextFinishWriteBack_AndTheCostingFollows()
        {
            var (folder, dish, salt) = Kitchen();
            // A third stock line (Tomatoes, 100) gives the calculator a line for Next to reach
            // after parsley.
            lock (Data.Recipes)
                Data.RecipeStockLines.Add(new S.RecipeStockLine { RecipeDetailId = Data.NewRecipeLineId(), RecipeId = dish.RecipeId, StockSupplierId = 1, PortionWeight = 100, UnitOfMeasurementId = 2, CostPerUnit = 4.5, IngredientDescription = "Tomatoes, Roma" });
            await using var app = await LoggedIn();
            Open(app, folder.FolderName, dish.RecipeName);
            // The calculator is a private field of the ingredient tab, so it is reached by
            // reflection, which breaks if the field is renamed.
            var calculator = app.OnMainThread(() => (Views.Components.StockIngredientCalculator)typeof(RecipeIngredient)
                .GetField("_ingredientCalc", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(Book(app).FindByName<RecipeIngredient>("IngredientTab")));
            var offMainThread = new List<string>();
            // Records the name of any calculator property raised off the main thread. The list
            // must stay empty through both editing passes.
            calculator.ViewModel.PropertyChanged += (sender, args) => { if (Device.IsInvokeRequired) lock (offMainThread) offMainThread.Add(args.PropertyName); };

            var screen = app.Run("row IngredientList 1");
            // The salmon's cost shown: 180 × 32 × 0.001 = 5.76, grossed up for 3% wastage by 0.03
            // / 0.97 + 1 ≈ 1.0309, giving about 5.94.
            foreach (var shown in new[] { "Salmon Fillet, Atlantic", "(1 kg)", "180", "g", "32", "3", Money(180 / 1.0 * 32 * 0.001 * (0.03 / 0.97 + 1)) })
                Assert.Contains($"[Label] {shown}\n", screen.Replace("\r", ""));
            Assert.Empty(offMainThread);

            // A second decimal point is ignored.
            Assert.Contains("[Label] 1.5\n", Keys(app, "C", "1", ".", ".", "5").Replace("\r", ""));
            // The salmon's quantity becomes 0.2. With the unit set to kg and the cost to 30, this
            // is costed below.
            Keys(app, "C", ".", "2");
            Field(app, "Measurement");
            app.Run("row MeasurementList kg");
            Field(app, "Cost per unit");
            Keys(app, "C", "3", "0");
            Field(app, "Wastage %");
            // C on the wastage field leaves it at 0. The ingredient cost is then 0.2 × 30 = 6 with
            // no gross-up.
            screen = Keys(app, "C");
            Assert.Matches($@"\[Label\] Ingredient cost\r?\n#\d+ \[Label\] {Regex.Escape(Money(6))}", screen);

            app.Run("tap Next");
            // Next moves to parsley and sets its quantity to 2.
            Keys(app, "C", "2");
            // The third line, in g, takes kg: the unit chosen on the first line can be chosen again.
            app.Run("tap Next");
            // Next moves to the tomatoes line: quantity 0.1 and, on the next step, the unit kg.
            Keys(app, "C", ".", "1");
            Field(app, "Measurement");
            app.Run("row MeasurementList kg");
            app.Run("tap Previous");
            // Two Previous steps return to the salmon, whose 0.2 was kept when the calculator
            // moved on.
            screen = app.Run("tap Previous");
            Assert.Contains("[Label] 0.2\n", screen.Replace("\r", ""));
            screen = app.Run("tap Finish");

            // Parsley: 2 × 2.2 = 4.4, grossed up for 10% wastage by 0.1 / 0.9 + 1 ≈ 1.111, giving
            // about 4.89.
            var parsleyCost = 2 / 1.0 * 2.2 * 1 * (0.1 / 0.9 + 1);
            // Tomatoes: 0.1 kg × 4.5 = 0.45, with no wastage. Delete markers are removed from each
            // row before comparing.
            Assert.Equal(new[] { $"Salmon Fillet, Atlantic | 0.2 kg | 1 kg | {Money(30)} | 0 | {Money(6)}",
                $"Parsley, Flat-leaf (bunch) | 2 ea | 1 ea | {Money(2.2)} | 10 | {Money(parsleyCost)}",
                $"Tomatoes, Roma | 0.1 kg | 1 kg | {Money(4.5)} | 0 | {Money(0.45)}" }, Rows(screen, "IngredientList").Select(r => r.Replace(" {Delete}", "")));
            // Finish closes the calculator, so its "Ingredient cost" caption is gone.
            Assert.DoesNotContain("[Label] Ingredient cost", screen);
            // The total also includes the Tomato Sauce sub-recipe line, read from the view model.
            var total = 6 + parsleyCost + 0.45 + Ingredients(app).IngredientsFromRecipe.Single().CostPerQty;
            Assert.Equal(total, Costing(app).TotalCost, 6);
            Assert.Matches($@"\[Label\] Total cost\r?\n#\d+ \[Label\] {Regex.Escape(Money(total))}", screen);
            Assert.Empty(offMainThread);

            // A line with no unit: Finish asks for one, and the calculator stays open until one is chosen.
            lock (Data.Recipes) Data.RecipeStockLines.Single(l => l.RecipeId == salt.RecipeId).UnitOfMeasurementId = 0;
            // Opens the salt in the same session. Open begins again from the menu.
            Open(app, folder.FolderName, salt.RecipeName);
            app.Run("row IngredientList 1");
            Keys(app, "C", "3");
            app.Run("tap Finish");
            Assert.True(await Toasted(app, "Warning", "Please select a unit"));
            Field(app, "Measurement");
            app.Run("row MeasurementList ea");
            screen = app.Run("tap Finish");
            // Only after a unit is chosen does Finish close the calculator and write 3 back.
            Assert.StartsWith("Parsley, Flat-leaf (bunch) | 3 ea | ", Rows(screen, "IngredientList").Single());
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task SubRecipe_OpensInAnotherBook_AndBackReturnsToTheRecipeAsItWas()
        {
            await using var app = await LoggedIn();
            Open(app, "Mains", "Seafood", "Salmon with Tomato Sauce");
            // Held to check that Back returns to this same page object.
            var salmon = Book(app);

            // The row action opens the sub-recipe as a new RecipeBook pushed over the salmon's.
            var screen = app.Run("action RecipeList 1 Open");

            Assert.Equal("Tomato Sauce", Book(app).Title);
            Assert.NotSame(salmon, app.CurrentPage);
            Assert.Equal(new[] { "Tomatoes, Roma", "Onions, Brown", "Olive Oil, Extra Virgin", "Parsley, Flat-leaf (bunch)" },
                Rows(screen, "IngredientList").Select(r => r.Split(" | ")[0]));
            Assert.Contains("[Label] Slow-cooked Roma tomato sauce.", screen);

            screen = app.Run("back");
            Assert.Same(salmon, app.CurrentPage);
            // The salmon's own ingredients are shown again, not the sauce's.
            Assert.Equal(new[] { "Salmon Fillet, Atlantic", "Butter, Unsalted" }, Rows(screen, "IngredientList").Select(r => r.Split(" | ")[0]));
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Costing_WorksTheSheetFromItsInputs_TheDesiredPricesFromFiveTargets_AndReloadResetsTheTargets()
        {
            var (folder, dish, _) = Kitchen();
            await using var app = await LoggedIn();
            // The server's costing of the dish, read before the screen opens, is the reference for
            // every figure below.
            var total = Data.CostsOf(dish).TotalCost;

            var screen = Open(app, folder.FolderName, dish.RecipeName);

            // The default sheet is listed after the desired-price table, which repeats some captions.
            string Shown(string caption) => Regex.Matches(app.Screen, $@"\[Label\] {Regex.Escape(caption)}\r?\n#\d+ \[Label\] (.*)")[^1].Groups[1].Value.TrimEnd('\r');
            // With one portion, cost per portion is the total rounded to cents.
            var costPerPortion = Math.Round(total, 2);
            // The selling price of 34 splits into 30.91 revenue and 3.09 GST, one eleventh of 34.
            Assert.Equal(Money(3.09), Shown("GST"));
            Assert.Equal(Money(30.91), Shown("Revenue"));
            Assert.Equal(Money(total), Shown("Total cost"));
            Assert.Equal(Money(costPerPortion), Shown("Cost per portion"));
            Assert.Equal(Money(30.91 - costPerPortion), Shown("Gross profit"));
            Assert.Equal(string.Format("{0:P}", (30.91 - costPerPortion) / 30.91), Shown("Gross profit %"));
            // Labour: 36 an hour for 15 minutes is 9.
            Assert.Equal(Money(9), Shown("Labour cost"));
            Assert.Equal(Money(Math.Round(costPerPortion + 9, 2)), Shown("Cost per portion with labour"));
            var desired = app.OnMainThread(() => Costing(app).DesiredPrice);
            Assert.Equal(new double[] { 30, 27, 25, 30, 32 }, new[] { desired.DesiredCostPercentage1, desired.DesiredCostPercentage2,
                desired.DesiredCostPercentage3, desired.DesiredCostPercentage4, desired.DesiredCostPercentage5 });
            // Each desired revenue is cost per portion divided by its target: target 2 is 27%.
            Assert.Equal(costPerPortion / 0.27, desired.Revenue2, 6);
            // The desired selling price adds 10% GST on top of the revenue: target 5 is 32%.
            Assert.Equal(costPerPortion / 0.32 * 1.1, desired.SellingPrice5, 6);

            app.Run($"type {EntryAfter(app, "Menu selling price")} 44");
            app.Run($"type {EntryAfter(app, "Number of portions")} 2");
            // Each "type" command goes to the entry found under that caption. Selling price 44
            // gives GST 4 and revenue 40. Two portions halve the cost per portion, and target 1
            // becomes 40%.
            screen = app.Run($"type {EntryAfter(app, "Target 1")} 40");

            Assert.Equal(Money(4), Shown("GST"));
            Assert.Equal(Money(40), Shown("Revenue"));
            Assert.Equal(Money(Math.Round(total / 2, 2)), Shown("Cost per portion"));
            // desired is the same object read before the edits, so it is seen updating in place.
            Assert.Equal(Math.Round(total / 2, 2) / 0.40, desired.Revenue1, 6);
            Assert.Matches($@"\[Label\] Revenue\r?\n#\d+ \[Label\] {Regex.Escape(Money(Math.Round(total / 2, 2) / 0.40))}", screen);

            app.Run("tap Save");

            // After Save the targets are back at their defaults, 40 included. The header values,
            // by contrast, were written to the server's recipe object.
            Assert.Equal(new double[] { 30, 27, 25, 30, 32 }, app.OnMainThread(() => new[] { desired.DesiredCostPercentage1, desired.DesiredCostPercentage2,
                desired.DesiredCostPercentage3, desired.DesiredCostPercentage4, desired.DesiredCostPercentage5 }));
            Assert.Equal((44.0, 2), (dish.MenuSellingPrice, dish.NoOfPortion));
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Save_SendsTheHeaderCostingAndTheLinesAddedRemovedAndEdited_AndReopeningShowsThem()
        {
            var (folder, dish, salt) = Kitchen();
            await using var app = await LoggedIn();
            Open(app, folder.FolderName, dish.RecipeName);

            app.Run("tap \"Add Stock\"");
            // The added tomatoes become row 3, and their quantity is set to 0.3.
            TapStock(app, "Tomatoes");
            app.Run("row IngredientList 3");
            Keys(app, "C", ".", "3");
            app.Run("tap Finish");
            // Row 2 is parsley, so the save should send it as removed.
            app.Run("action IngredientList 2 Delete");
            app.Run("row IngredientList 1");
            // The salmon goes from 180 to 150.
            Keys(app, "C", "1", "5", "0");
            app.Run("tap Finish");
            app.Run("tap Recipes");
            app.Run("tap \"Add Recipe\"");
            app.Run($"tap \"{folder.FolderName}\"");
            app.Run($"tap \"{salt.RecipeName}\"");
            app.Run("tap Select");
            // Deletes the original Tomato Sauce, leaving the salt as row 1, whose quantity is set
            // to 20.
            app.Run("action RecipeList 1 Delete");
            app.Run("row RecipeList 1");
            Keys(app, "C", "2", "0");
            app.Run("tap Finish");
            foreach (var (caption, value) in new[] { ("Menu selling price", "38"), ("Number of portions", "2"), ("Chef cost per hour", "40"),
                         ("Time taken (minutes)", "20"), ("Recipe limit %", "33"), ("Recipe limit with labour %", "41") })
                app.Run($"type {EntryAfter(app, caption)} {value}");

            // One save carries the header, the costing inputs and every line change made above.
            app.Run("tap Save");

            Assert.True(await Toasted(app, "Success", "Recipe saved successfully"));
            Assert.Equal((38.0, 2, 40.0, 20.0, 33.0, 41.0), (dish.MenuSellingPrice, dish.NoOfPortion, dish.CostChefPerHour, dish.TimeTaken,
                dish.CustomFoodCostPercentageLimit, dish.CustomFoodCostPercentageLimitWithLabour));
            // The server keeps the edited salmon first, then the added tomatoes; parsley is gone.
            Assert.Equal(new[] { (4, 150.0, 2), (1, 0.3, 1) }, Data.RecipeStockLines.Where(l => l.RecipeId == dish.RecipeId)
                .Select(l => (l.StockSupplierId, l.PortionWeight, l.UnitOfMeasurementId)));
            Assert.Equal(new[] { (salt.RecipeId, 20.0) }, Data.RecipeSubLines.Where(l => l.RecipeId == dish.RecipeId).Select(l => (l.RecipeUsedId, l.PortionWeight)));

            // Back leads to the browser, and reopening reads the saved recipe from the server
            // again.
            app.Run("back");
            app.Run($"row \"{folder.FolderName}\"");
            app.Run($"row \"{dish.RecipeName}\"");
            var screen = app.Run("tap Open");
            Assert.Equal(new[] { "Salmon Fillet, Atlantic | 150 g", "Tomatoes, Roma | 0.3 kg" }, Rows(screen, "IngredientList").Select(r => string.Join(" | ", r.Split(" | ").Take(2))));
            Assert.Equal(new[] { $"{salt.RecipeName} | 20 g" }, Rows(screen, "RecipeList").Select(r => string.Join(" | ", r.Split(" | ").Take(2))));
            Assert.Equal(Data.CostsOf(dish).TotalCost, Costing(app).TotalCost, 6);
            Assert.Equal(38, Costing(app).SellingPrice);
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Save_RefusedByTheServer_SaysSoAndKeepsTheEdits()
        {
            var (folder, dish, _) = Kitchen();
            await using var app = await LoggedIn();
            Open(app, folder.FolderName, dish.RecipeName);
            app.Run($"type {EntryAfter(app, "Menu selling price")} 50");
            // Removing the recipe from the server after it was opened makes the save fail.
            lock (Data.Recipes) Data.Recipes.Remove(dish);

            app.Run("tap Save");

            Assert.True(await Toasted(app, "Error", "The recipe could not be saved. Please try again."));
            Assert.DoesNotContain(app.Toasts, t => t.Description == "Recipe saved successfully");
            // The typed selling price is still on screen after the refusal.
            Assert.Equal(50, Costing(app).SellingPrice);
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Picker_FromWastage_OpensFoldersLazilyInOrder_TogglesRecipes_AndSelectReturnsTheChoice()
        {
            await using var app = await LoggedIn();
            app.Run("menu Wastage");
            app.Run("tap New");
            // The prompt for the new wastage's name is answered before the detail page appears.
            app.Run("answer ok Spoiled sauces");
            Assert.IsType<WastageDetail>(app.CurrentPage);
            app.Run("tap Add");
            app.Run("answer Recipe");
            // Errors counted from here, so only what the picker causes is checked at the end.
            var errors = app.Errors.Count;

            Assert.Equal(new[] { "Desserts", "Mains", "Sauces & Stocks" }, TreeRows(app).Take(3));
            // Folders load lazily: Fish Stock is absent until its folder is opened.
            Assert.DoesNotContain("Fish Stock", TreeRows(app));
            // A double tap opens a folder once; closing it closes its opened subfolder too.
            app.OnMainThread(() =>
            {
                var mains = ((NativeRecipeTree)app.CurrentPage).FindByName<StackLayout>("TheStack").Children.OfType<RecipeTemplate>().Single(r => r.label.Text == "Mains");
                var tap = mains.GestureRecognizers.OfType<TapGestureRecognizer>().Single();
                // Two taps sent back to back in one main-thread call, to see that the folder opens
                // only once.
                tap.SendTapped(mains);
                tap.SendTapped(mains);
            });
            Assert.True(TestApp.WaitFor(app, () => TreeRows(app).Contains("Seafood")));
            // The result is ignored. This only gives a second Seafood row a short chance to appear
            // before the exact rows are compared.
            TestApp.WaitFor(app, () => TreeRows(app).Count(r => r == "Seafood") > 1, 1);
            app.Run("tap Seafood");
            Assert.Equal(new[] { "Desserts", "Mains", "Seafood", "Prawn Linguine", "Salmon with Tomato Sauce", "Sauces & Stocks" }, TreeRows(app).Take(6));
            // Closing Mains also removes the open Seafood subfolder and its recipes.
            app.Run("tap Mains");
            Assert.Equal(new[] { "Desserts", "Mains", "Sauces & Stocks" }, TreeRows(app).Take(3));
            app.Run("tap \"Sauces & Stocks\"");
            var rows = TreeRows(app);
            Assert.Equal(new[] { "Sauces & Stocks", "Fish Stock", "Herb Butter", "Tomato Sauce" }, rows.Skip(rows.IndexOf("Sauces & Stocks")).Take(4));

            app.Run("tap \"Fish Stock\"");
            app.Run("tap \"Herb Butter\"");
            // Fish Stock is chosen, then Herb Butter, then Fish Stock again, which unchooses it.
            // Only Herb Butter stays green.
            app.Run("tap \"Fish Stock\"");
            Assert.Equal(new[] { Color.Black, Color.Green }, app.OnMainThread(() => ((NativeRecipeTree)app.CurrentPage).FindByName<StackLayout>("TheStack").Children
                .OfType<RecipeTemplate>().Where(r => r.label.Text == "Fish Stock" || r.label.Text == "Herb Butter").Select(r => r.label.TextColor).ToArray()));
            // Closing and reopening the folder keeps Herb Butter chosen, as Select then shows.
            app.Run("tap \"Sauces & Stocks\"");
            Assert.DoesNotContain("Herb Butter", TreeRows(app));
            app.Run("tap \"Sauces & Stocks\"");
            rows = TreeRows(app);
            Assert.Equal(new[] { "Sauces & Stocks", "Fish Stock", "Herb Butter", "Tomato Sauce" }, rows.Skip(rows.IndexOf("Sauces & Stocks")).Take(4));

            var screen = app.Run("tap Select");

            Assert.IsType<WastageDetail>(app.CurrentPage);
            // The wastage list's second column holds the recipe name.
            Assert.Equal(new[] { "Herb Butter" }, Rows(screen, "TheList").Select(r => r.Split(" | ")[1]));
            Assert.Equal(errors, app.Errors.Count);
        }

        [LorririaFact]
        public async Task Picker_Search_ExpandsTheFoldersFound_AnEmptyFolderShows_AndReloadGoesBackToTheFolders()
        {
            await using var app = await LoggedIn();
            Open(app, "Mains", "Seafood", "Salmon with Tomato Sauce");
            app.Run("tap Recipes");
            app.Run("tap \"Add Recipe\"");
            var (reload, search) = app.OnMainThread(() => (((NativeRecipeTree)app.CurrentPage).FindByName<Image>("ReloadButton").Bounds,
                ((NativeRecipeTree)app.CurrentPage).FindByName<SearchBar>("TheSearchBar").Bounds));
            // Laid out on the 1024-wide screen, the search bar must sit right of the reload button
            // and not run past the edge.
            Assert.True(search.Left >= reload.Right && search.Right <= 1024, $"the search bar {search} covers the reload button {reload}");

            app.Run("type TheSearchBar sauce");
            // A match opens the folders leading to it. "Sauces & Stocks" matches by name and lists
            // all its recipes.
            Assert.Equal(new[] { "Mains", "Seafood", "Salmon with Tomato Sauce", "Sauces & Stocks", "Fish Stock", "Herb Butter", "Tomato Sauce" }, TreeRows(app));

            app.Run("type TheSearchBar dessert");
            // "dessert" matches only the Desserts folder, which shows with no rows under it.
            Assert.Equal(new[] { "Desserts" }, TreeRows(app));
            Assert.Empty(app.Errors);

            app.Run("tap ReloadButton");
            // Reload drops the search and shows the root folders again.
            Assert.Equal(new[] { "Desserts", "Mains", "Sauces & Stocks" }, TreeRows(app).Take(3));

            app.Run("type TheSearchBar linguine");
            app.Run("tap \"Prawn Linguine\"");
            var screen = app.Run("tap Select");
            // The picked recipe is appended after the existing Tomato Sauce line.
            Assert.Equal(new[] { "Tomato Sauce", "Prawn Linguine" }, Rows(screen, "RecipeList").Select(r => r.Split(" | ")[0]));
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Picker_ARecipeTheServerCannotRead_IsLeftOutWithItsMessage_AndTheOthersAreAdded()
        {
            var (folder, dish, salt) = Kitchen();
            await using var app = await LoggedIn();
            Open(app, folder.FolderName, dish.RecipeName);
            app.Run("tap Recipes");
            app.Run("tap \"Add Recipe\"");
            app.Run($"tap \"{folder.FolderName}\"");
            app.Run($"tap \"{salt.RecipeName}\"");
            app.Run("tap \"Sauces & Stocks\"");
            app.Run("tap \"Fish Stock\"");
            // The salt is removed after being chosen, so the server cannot read it when Select
            // sends the choice.
            lock (Data.Recipes) Data.Recipes.Remove(salt);

            var screen = app.Run("tap Select");

            Assert.True(await Toasted(app, "Error", $"Recipe {salt.RecipeId} was not found."));
            // Fish Stock is still added after the existing Tomato Sauce, and the book stays open.
            Assert.Equal(new[] { "Tomato Sauce", "Fish Stock" }, Rows(screen, "RecipeList").Select(r => r.Split(" | ")[0]));
            Assert.IsType<RecipeBook>(app.CurrentPage);
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Picker_FromARequisitionOrdersStockList_AddsTheStockOfTheChosenRecipesThatTheSupplierCarries()
        {
            await using var app = await LoggedIn();
            // The list the stock screen adds to. The test reads it directly to see what the picker
            // produced.
            var items = new ObservableCollection<StockOrderDetailItemViewModel>();
            // Pushed as StockOrderAdd does for a requisition supplier (the ordering screens are another area's).
            _ = app.OnMainThread(() => Routing.NavPage.PushAsync((Page)ViewFactory.CreatePage(typeof(StockListViewModel), (vm, page) =>
                ((StockList)page).InitOrder(items, new StockOrderResponse { SupplierId = 50, SupplierName = "Head Office Kitchen" }, true, true))));
            app.Run("screen");

            app.Run("tap \"Add Recipe\"");
            Assert.IsType<NativeRecipeTree>(app.CurrentPage);
            app.Run("tap Mains");
            app.Run("tap Seafood");
            app.Run("tap \"Salmon with Tomato Sauce\"");
            app.Run("tap \"Prawn Linguine\"");
            app.Run("tap Select");

            Assert.IsType<StockList>(app.CurrentPage);
            // The expected set includes the stocks of the Tomato Sauce sub-recipe, listed in the
            // sub-recipe test. It is compared sorted because the order is not checked.
            var expected = new[] { "Salmon Fillet, Atlantic", "Butter, Unsalted", "Tomatoes, Roma", "Onions, Brown", "Olive Oil, Extra Virgin", "Parsley, Flat-leaf (bunch)" };
            Assert.Equal(expected.OrderBy(d => d), app.OnMainThread(() => items.Select(i => i.StockDesc).OrderBy(d => d).ToList()));
            // Every added item gets quantity 1 and the requisition supplier's name.
            Assert.All(app.OnMainThread(() => items.ToList()), i => Assert.Equal((1.0, "Head Office Kitchen"), (i.StockQty, i.SupplierName)));
            Assert.Empty(app.Errors);
        }
    }
}
