using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Game.Tests.Turbine.Unity;
using GameClient;
using Turbine;
using Turbine.Collections;
using Turbine.ComponentModel;
using Turbine.DependencyInjection;
using Turbine.Threading.Tasks;
using Turbine.Unity.Bindings;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using MonoBehaviourHost = global::Turbine.Unity.MonoBehaviourHost;
using UnityObject = UnityEngine.Object;

namespace Game.Tests.Screens
{
    /// <summary>
    /// GameClient: a ListView builds one view per entry of its ItemsSource from its item view
    /// generator's template and binds each view to its entry; an observable source rebuilds the list
    /// on the Unity thread when it changes.
    /// </summary>
    [Collection(UnityPlayerCollection.Name)]
    public class ListViewTests : IDisposable
    {
        /// <summary>An entry of a list, as the game's list models hold them.</summary>
        public class Entry : NotificationObject
        {
            public Entry(string name)
            {
                Name = name;
            }

            public string Name { get; }
        }

        /// <summary>
        /// A node of a tree list, as the allegiance members list's nodes are: expanding it the first
        /// time sets its children.
        /// </summary>
        public class TreeNode : AbstractHierarchyNode
        {
            public readonly NotifyList<AbstractHierarchyNode> Populated = new NotifyList<AbstractHierarchyNode>();

            public TreeNode(TreeNode parent, int children) : base(parent)
            {
                for (int i = 0; i < children; i++)
                    Populated.Add(new TreeNode(this, 0));
            }

            protected override void PopulateChildren()
            {
                Children = Populated;
            }

            public void CloseOtherExpandedNodes() => CloseExpandedNodes();
        }

        private readonly Func<IServiceProvider> previousLocator = ServiceProvider.Locator;
        private readonly UnityTaskScheduler scheduler;
        private readonly GameObject template;
        private readonly GameObject list;
        private readonly ListView listView;

        public ListViewTests()
        {
            MonoBehaviourHost.Shutdown();
            UnityPlayerLoop.RunFrame();
            MonoBehaviourHost.Initialize();
            scheduler = new UnityTaskScheduler();
            var services = ServiceProvider.Build(s => s.AddSingleton<IUnityTaskScheduler>(scheduler));
            ServiceProvider.Locator = () => services;

            // The row prefab: a label bound to the entry's Name.
            template = UnityPlayerLoop.CreatePrefab("Row");
            var label = template.AddComponent<Text>();
            var rowBindings = template.AddComponent<Bindings>();
            SetSerializedField(rowBindings, "serializedBindingDescriptions", new List<BindingDescription>
            {
                new BindingDescription
                {
                    SourceType = BindingSourceType.DataContext,
                    Path = "Name",
                    TargetComponent = label,
                    TargetComponentProperty = "text",
                },
            });

            // The list as a panel holds it: the ListView and a SimpleItemViewGenerator whose template
            // is the row prefab.
            list = new GameObject("List");
            list.SetActive(false);
            var generator = list.AddComponent<SimpleItemViewGenerator>();
            SetSerializedField(generator, "template", template);
            listView = list.AddComponent<ListView>();
            listView.ItemViewGenerator = generator;
            list.SetActive(true);
            UnityPlayerLoop.RunFrame();
        }

        public void Dispose()
        {
            UnityObject.Destroy(list);
            UnityObject.Destroy(template);
            UnityPlayerLoop.RunFrame();
            ServiceProvider.Locator = previousLocator;
            scheduler.Dispose();
            MonoBehaviourHost.Shutdown();
            UnityPlayerLoop.RunFrame();
        }

        /// <summary>Sets a field as the scene or prefab asset holds it (Unity fills serialized fields on load).</summary>
        private static void SetSerializedField(object component, string name, object value)
        {
            component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
        }

        private string[] ShownRows()
        {
            return Enumerable.Range(0, list.transform.childCount)
                .Select(i => list.transform.GetChild(i).gameObject)
                .Where(row => row.activeSelf)
                .Select(row => row.GetComponent<Text>().text)
                .ToArray();
        }

        [Fact]
        public void SettingTheItemsSource_GeneratesOneBoundViewPerEntry_InOrder()
        {
            listView.ItemsSource = new[] { new Entry("Archers"), new Entry("Cavalry"), new Entry("Pikemen") };
            Assert.Equal(3, list.transform.childCount);

            // The rows' bindings start with the next frame.
            UnityPlayerLoop.RunFrame();

            Assert.Equal(new[] { "Archers", "Cavalry", "Pikemen" }, ShownRows());
            var first = list.transform.GetChild(0).gameObject;
            Assert.Equal("Row", first.name);
            Assert.Equal("Archers", ((Entry)first.GetComponent<Bindings>().DataContext).Name);
        }

        [Fact]
        public void WithItsOwnViewsOnTop_TheRowsFollowThemInTheParent_AndTheEmptyNoticeHides()
        {
            // As a panel lays it out: the rows go under a content object that starts with a header.
            var content = new GameObject("Content");
            new GameObject("Header").transform.SetParent(content.transform);
            var empty = new GameObject("Empty");
            SetSerializedField(listView, "Parent", content);
            SetSerializedField(listView, "nonItemViewsSortToTop", true);
            SetSerializedField(listView, "_noItemsNotification", empty);

            listView.ItemsSource = new[] { new Entry("Archers"), new Entry("Cavalry") };

            Assert.Equal(new[] { "Header", "Row", "Row" }, Enumerable.Range(0, 3).Select(i => content.transform.GetChild(i).name));
            Assert.False(empty.activeSelf);
            UnityObject.Destroy(content);
            UnityObject.Destroy(empty);
        }

        [Fact]
        public void AChangeOfAnObservableSource_RebuildsTheListOnTheUnityThread_ReusingItsViews()
        {
            var entries = new ObservableCollection<Entry> { new Entry("Archers"), new Entry("Cavalry") };
            listView.ItemsSource = entries;
            UnityPlayerLoop.RunFrame();
            var firstRow = list.transform.GetChild(0).gameObject;

            entries.Insert(0, new Entry("Scouts"));

            // The refresh handed to the Unity task scheduler on the Unity thread runs at once; the
            // new row's bindings start in the next frame.
            Assert.Equal(3, list.transform.childCount);
            UnityPlayerLoop.RunFrame();
            Assert.Equal(new[] { "Scouts", "Archers", "Cavalry" }, ShownRows());
            Assert.Contains(firstRow, Enumerable.Range(0, 3).Select(i => list.transform.GetChild(i).gameObject));
        }

        [Fact]
        public void ClosingTheExpandedNodesOfATree_CollapsesAndClearsThemBelowTheParent()
        {
            var root = new TreeNode(null, 2);
            root.Toggle();
            var (opened, other) = ((TreeNode)root.Children[0], (TreeNode)root.Children[1]);
            opened.Populated.Add(new TreeNode(opened, 0));
            opened.Toggle();

            // Closed from a sibling: the expanded nodes below their shared parent close.
            other.CloseOtherExpandedNodes();

            Assert.False(opened.IsExpanded);
            Assert.Empty(opened.Populated);
            Assert.True(root.IsExpanded);
            Assert.Equal(2, root.Children.Count);
        }
    }
}
