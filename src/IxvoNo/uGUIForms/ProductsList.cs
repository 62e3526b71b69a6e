/*
 * Builds a product browser with two panels: category toggles on the left, and on the right the
 * product elements that FilterProducts rebuilds from the category and name filters. Initialize
 * wraps each category, stores the caller's callbacks, creates the toggles and the search field,
 * and then runs the first filter. The callbacks must be set before any filter runs, because
 * FilterProducts calls the filter-changed callbacks without checks. Each filter run bumps
 * filterRun, and asynchronous product lookups from older runs discard their results. Show and Hide
 * also move the left panel.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Attributes.LocalResources;
using UnityEngine.UI;
using IxvoNo.uGUIForms.Controls;
using UnityEngine.EventSystems;
using IxvoNo.Data.Enums;
using IxvoNo.DTS;
using IxvoNo.DTS.Localization;
using UnityEngine;

namespace IxvoNo.uGUIForms
{
    [ResourcesPath("UI/Forms/ProductsList")]
    public class ProductsList : Base
    {
        private Action onBackButton;
        private Action<Guid> onOpenProductButton;
        private Action<Guid> onOpenProductWithDragButton;
        private Action<PointerEventTypes, PointerEventData> onDragProductButton;
        private Action<string> onCategoryFilterChanged;
        private Action<string> onNameFilterChanged;
        
        public RectTransform leftPanel;
        public InputField searchInput;
        public Text searchInputPlaceholder;
        public Button backButton;
        public LayoutGroup leftGroup;
        public LayoutGroup rightGroup;
        public ScrollRect rightScrollRect;
        /// <summary>
        /// Pairs each category with its toggle; the pairs are filled in Initialize and the toggles
        /// are created in CreateGraphics.
        /// </summary>
        private CategoryWithButton[] allCategories;
        private List<ProductsListElement> productElements = new List<ProductsListElement>();
        private string categoryFilter;
        private string nameFilter;
        /// <summary>
        /// Generation counter: each FilterProducts call increments it and its lookups capture the
        /// new value, so only the latest run adds elements.
        /// </summary>
        private int filterRun;

        public override UILayers myUILayer
        {
            get { return UILayers.Windows; }
        }

        private class CategoryWithButton
        {
            public CategoriesList.CategoryInfo Category;
            public ProductsListCategory Button;
        }

        public Overrides.ButtonDraggable GetFirstAvailableProductButton()
        {
            // Returns the first element added by the latest run, which comes from the first lookup
            // to complete, not necessarily the category's first product.
            if (productElements != null)
                if (productElements.Count > 0)
                    return productElements[0].ButtonOpen;
            return null;
        }

        public Common.Promises.IPromise Initialize(CategoriesList categoriesList, string defaultCategoryFilter, string defaultNameFilter,
            Action onBackButton,
            Action<Guid> onOpenProductButton, Action<Guid> onOpenProductWithDragButton,
            Action<PointerEventTypes, PointerEventData> onDragProductButton,
            Action<string> onCategoryFilterChanged, 
            Action<string> onNameFilterChanged)
        {
            Common.Promises.Deferred promise = new Common.Promises.Deferred();

            allCategories = Array.ConvertAll(categoriesList.categories.ToArray(),
                x => new CategoryWithButton() {Category = x});

            this.onBackButton = onBackButton;
            this.onOpenProductButton = onOpenProductButton;
            this.onOpenProductWithDragButton = onOpenProductWithDragButton;
            this.onDragProductButton = onDragProductButton;
            this.onCategoryFilterChanged = onCategoryFilterChanged;
            this.onNameFilterChanged = onNameFilterChanged;
            
            CreateGraphics(defaultNameFilter);
            
            FilterProducts(defaultCategoryFilter, defaultNameFilter);
            
            return promise.Resolve();
        }

        private void CreateGraphics(string defaultNameFilter)
        {
            backButton.onClick.AddListener(() => onBackButton());

            Localize(searchInputPlaceholder, LocalizationKey.Search);
            // Set before the change listener is attached, so this assignment does not start a
            // filter run.
            searchInput.text = (defaultNameFilter ?? "");

            searchInput.onValueChanged.AddListener(filter =>
            {
                // Typing keeps the current category and replaces only the name filter.
                FilterProducts(categoryFilter, filter);
            });

            ProductsListCategory button = GetControlPrefab<ProductsListCategory>();
            for (int i = 0; i < allCategories.Length; i++)
            {
                if(allCategories[i].Button)
                    Destroy(allCategories[i].Button.gameObject);
                
                // Declared inside the loop, so each toggle's closure captures its own category
                // name.
                string categoryName = allCategories[i].Category.name;
                allCategories[i].Button = Instantiate(button);
                allCategories[i].Button.Initialize(false, isOn =>
                {
                    // Switching a toggle off does nothing; only the toggle being turned on changes
                    // the filter.
                    if (isOn == false) return;
                    FilterProducts(categoryName, nameFilter);
                });
                allCategories[i].Button.SetLabel(categoryName);
                allCategories[i].Button.transform.SetParent(leftGroup.transform);
                // Reparenting can change the scale, so the prefab's scale is restored.
                allCategories[i].Button.transform.localScale = button.transform.localScale;
            }
        }

        private void FilterProducts(string newCategoryFilter, string newNameFilter)
        {
            if (string.IsNullOrEmpty(newCategoryFilter))
            {
                // An empty category filter falls back to the first category, or to null when there
                // are none; with categories Chairs and Tables, null becomes Chairs.
                newCategoryFilter = allCategories.Length != 0 ? allCategories[0].Category.name : null;
            }

            categoryFilter = newCategoryFilter;
            nameFilter = newNameFilter;
            int run = ++filterRun;
            onCategoryFilterChanged(categoryFilter);
            onNameFilterChanged(nameFilter);

            ProductsListElement productTemplate = GetControlPrefab<ProductsListElement>();

            if (productElements == null)
                productElements = new List<ProductsListElement>();
            else
            {
                // Elements from the previous run are destroyed before the new run starts its
                // lookups.
                for (int i = 0; i < productElements.Count; i++)
                {
                    Destroy(productElements[i].gameObject);
                }
                productElements.Clear();
            }

            for (int i = 0; i < allCategories.Length; i++)
            {
                CategoriesList.CategoryInfo category = allCategories[i].Category;
                ProductsListCategory categoryButton = allCategories[i].Button;
                bool searchByName = string.IsNullOrEmpty(nameFilter) == false;
                // During a name search the category toggles are hidden and every category is
                // searched; otherwise only the selected category's products are listed and its
                // toggle is turned on.
                categoryButton.gameObject.SetActive(!searchByName);
                if (!searchByName)
                {
                    categoryButton.isOn = (category.name == categoryFilter);
                }

                if (searchByName == false)
                {
                    if (string.IsNullOrEmpty(categoryFilter) == false)
                    {
                        if (category.name != categoryFilter) continue;
                    }
                }

                for (int j = 0; j < category.products.Length; j++)
                {
                    Guid productId = category.products[j];
                    Root.Root.Data.Products.GetById(productId).Done(productInfo =>
                    {
                        // Drops the result if the form was destroyed (Unity's overloaded bool) or
                        // a newer filter run has started.
                        if(this == false || run != filterRun) return;
                        if (string.IsNullOrEmpty(nameFilter) == false)
                        {
                            // Case-insensitive substring test: the filter "ch" matches "Office
                            // Chair".
                            if(productInfo.name.ToLower().Contains(nameFilter.ToLower()) == false)
                                return;
                        }

                        ProductsListElement productElement = Instantiate(productTemplate);
                        productElement.SetDataFromProduct(productInfo, () => onOpenProductButton(productInfo.id),
                            () =>
                            {
                                // Opening with drag hides this form first, then passes the product
                                // id to the caller.
                                Hide(null, false);
                                onOpenProductWithDragButton(productInfo.id);
                            },
                            onDragProductButton,
                            () => onBackButton(),
                            rightScrollRect);
                        productElement.transform.SetParent(rightGroup.transform);
                        productElement.transform.localScale = productTemplate.transform.localScale;

                        // The thumbnail arrives asynchronously and is set on the element when it
                        // is ready.
                        Core_old.GetProductsBank().GetProductThumbnail(productInfo.id)
                            .Done(texture => productElement.SetProductImage(texture));

                        productElements.Add(productElement);
                    });
                }
            }
        }

        public override void Show(Action onComplete = null)
        {
            base.Show(onComplete);
            ShowLeftPanel(leftPanel);
        }

        public override void Hide(Action onComplete = null, bool instant = false)
        {
            base.Hide(onComplete, instant);
            HideLeftPanel(leftPanel, instant);
        }
    }
}
