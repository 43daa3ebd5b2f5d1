/*
 * A node of a recipe folder tree read from JSON: Children holds nested nodes and the "leaf" key
 * sets IsRecipe. Type and RecipeId both come from splitting Id on ';' the first time either is
 * read. The first piece is the type and the second is parsed as the recipe id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BraneTro.Models.Response
{
    public class RecipeFolderResponse
    {
        /// <summary>
        /// Filled once from Id and never refreshed, so changing Id after Type or RecipeId was read
        /// leaves both answering from the old id; Id must be set before either is read.
        /// </summary>
        private string[] _idFragments;
        public string Id { get; set; }
        public string Text { get; set; }
        public int RecipeId
        {
            get
            {
                if (_idFragments == null) {
                    _idFragments = Id.Split(';');
                }

                int recipeId = -1;
                try
                {
                    // Example: "a;12" gives 12. "a" has no second piece and "a;x" is not a number,
                    // so both are logged and give -1.
                    recipeId = int.Parse(_idFragments[1]);
                }
                catch(Exception e) {
                    Toaster.Log("Recipe Exception" + e);
                }
                return recipeId;
            }
        }
        public string Type
        {
            get
            {
                if (_idFragments == null)
                {
                    _idFragments = Id.Split(';');
                }
                return _idFragments[0];
            }
        }

        [JsonProperty(PropertyName = "leaf")]
        public bool IsRecipe { get; set; }
        public List<RecipeFolderResponse> Children { get; set; }
        /// <summary>
        /// Children has no initializer, so it must be set before this is read.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                return Children.Count > 0;
            }
        }

        public Color TextColor
        {
            get
            {
                if (!IsRecipe)
                    return Color.Green;
                return Color.FromHex("333");
            }
        }

        [JsonIgnore]
        public bool IsSelected { get; set; }
    }
}
