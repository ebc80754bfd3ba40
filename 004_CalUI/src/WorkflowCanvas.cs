using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CalMAN_Workflow;

namespace CalUI
{
    /// <summary>
    /// Shows the child windows of the selected page, each in the visual made for its view model;
    /// the selected one is the one whose properties the side panel edits.
    /// </summary>
    public class WorkflowCanvas : ListBox
    {
        public WorkflowCanvas()
        {
            ItemTemplateSelector = new ChildWindowVisualSelector();
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
        }

        /// <summary>
        /// An image of each child window as drawn now, in canvas order; windows not drawn yet are
        /// left out.
        /// </summary>
        public IEnumerable<Tuple<ChildWindow, BitmapSource>> ScrapeImages()
        {
            List<Tuple<ChildWindow, BitmapSource>> images = new List<Tuple<ChildWindow, BitmapSource>>();
            foreach (ChildWindow child in Items.OfType<ChildWindow>())
            {
                FrameworkElement container = ItemContainerGenerator.ContainerFromItem(child) as FrameworkElement;
                if (container == null || container.ActualWidth < 1 || container.ActualHeight < 1)
                    continue;
                RenderTargetBitmap bitmap = new RenderTargetBitmap((int)container.ActualWidth, (int)container.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(container);
                images.Add(Tuple.Create(child, (BitmapSource)bitmap));
            }
            return images;
        }
    }

    /// <summary>
    /// A page of a printed report: the child windows given, each drawn in its visual at its place
    /// and size on the page; windows with no visual are left out.
    /// </summary>
    public class PrintableWorkflowCanvas : Canvas
    {
        public IEnumerable<ChildWindow> ChildWindowSource { get; set; }

        public void DoFullRefresh()
        {
            Children.Clear();
            if (ChildWindowSource == null)
                return;
            foreach (ChildWindow child in ChildWindowSource)
            {
                Type visual = WorkflowVisualsFactory.GetVisualType(child.ItemType);
                if (visual == null)
                    continue;
                FrameworkElement element = (FrameworkElement)Activator.CreateInstance(visual);
                element.DataContext = child;
                element.Width = child.BaseProps.ChildWidth;
                element.Height = child.BaseProps.ChildHeight;
                SetLeft(element, child.BaseProps.Left);
                SetTop(element, child.BaseProps.Top);
                Children.Add(element);
            }
            UpdateLayout();
        }
    }

    /// <summary>
    /// Picks the visual of a child window by its type, as the visuals factory names it; a window with
    /// no visual shows as text.
    /// </summary>
    public class ChildWindowVisualSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            ChildWindow child = item as ChildWindow;
            Type visual = child == null ? null : WorkflowVisualsFactory.GetVisualType(child.ItemType);
            if (visual == null)
                return null;
            return new DataTemplate() { VisualTree = new FrameworkElementFactory(visual) };
        }
    }

    /// <summary>
    /// Picks, for a property view model, the property control whose ViewModelType it is.
    /// </summary>
    public class PropertyControlSelector : DataTemplateSelector
    {
        private static readonly Dictionary<Type, Type> Controls = typeof(PropertyControlSelector).Assembly.GetTypes()
            .Where(type => typeof(IPropertyControl).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
            .ToDictionary(type => ((IPropertyControl)Activator.CreateInstance(type)).ViewModelType, type => type);

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            for (Type type = item == null ? null : item.GetType(); type != null; type = type.BaseType)
            {
                Type control;
                if (Controls.TryGetValue(type, out control))
                    return new DataTemplate() { VisualTree = new FrameworkElementFactory(control) };
            }
            return null;
        }
    }
}
