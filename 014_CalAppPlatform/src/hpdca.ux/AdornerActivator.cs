namespace hpdca.ux.UI.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Documents;

    /// <summary>
    /// Shows and removes adorners on an element's adorner layer.
    /// </summary>
    public static class AdornerActivator
    {
        public static void ActivateAdorner(UIElement target, Func<UIElement, Adorner> createAdorner)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(target);
            if (layer != null)
            {
                layer.Add(createAdorner(target));
            }
        }

        /// <summary>
        /// Removes every adorner on adornedElement from the adorner layer above layerElement.
        /// </summary>
        public static void RemoveAdorners(UIElement layerElement, UIElement adornedElement)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(layerElement);
            Adorner[] adorners = layer == null ? null : layer.GetAdorners(adornedElement);
            if (adorners != null)
            {
                foreach (Adorner adorner in adorners)
                {
                    layer.Remove(adorner);
                }
            }
        }
    }
}
