// Stand-in for Prism 4's region manager, written from this project's calls: RegionManager.RegionName marks
// a control as a named region; RequestNavigate resolves a view registered by name through the service
// locator and shows it there; RegisterViewWithRegion adds a view from a delegate. A request for a region
// not created yet waits until the control that names it is created.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CommonServiceLocator;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>Places views into named regions.</summary>
    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string source);

        IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate);
    }

    /// <summary>The region manager, with the RegionName attached property.</summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private static readonly Dictionary<string, DependencyObject> Regions = new Dictionary<string, DependencyObject>();

        private static readonly Dictionary<string, List<Func<object>>> Pending = new Dictionary<string, List<Func<object>>>();

        public static string GetRegionName(DependencyObject obj)
        {
            return (string)obj.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject obj, string value)
        {
            obj.SetValue(RegionNameProperty, value);
        }

        public void RequestNavigate(string regionName, string source)
        {
            AddOrWait(regionName, () => ServiceLocator.Current.GetInstance<object>(source));
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Func<object> getContentDelegate)
        {
            AddOrWait(regionName, getContentDelegate);
            return this;
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var name = (string)e.NewValue;
            if (name == null)
            {
                return;
            }
            Regions[name] = d;
            List<Func<object>> waiting;
            if (Pending.TryGetValue(name, out waiting))
            {
                Pending.Remove(name);
                foreach (var getView in waiting)
                {
                    Show(d, getView());
                }
            }
        }

        private static void AddOrWait(string regionName, Func<object> getView)
        {
            DependencyObject host;
            if (Regions.TryGetValue(regionName, out host))
            {
                Show(host, getView());
                return;
            }
            List<Func<object>> waiting;
            if (!Pending.TryGetValue(regionName, out waiting))
            {
                Pending[regionName] = waiting = new List<Func<object>>();
            }
            waiting.Add(getView);
        }

        /// <summary>An items control shows every view (a selector selects the first); a content control shows the last.</summary>
        private static void Show(DependencyObject host, object view)
        {
            var items = host as ItemsControl;
            if (items != null)
            {
                if (!items.Items.Cast<object>().Any(v => v.GetType() == view.GetType()))
                {
                    items.Items.Add(view);
                }
                var selector = host as Selector;
                if (selector != null && selector.SelectedIndex < 0)
                {
                    selector.SelectedIndex = 0;
                }
                return;
            }
            var content = host as ContentControl;
            if (content == null)
            {
                throw new InvalidOperationException("A region must be an ItemsControl or a ContentControl.");
            }
            content.Content = view;
        }
    }
}
