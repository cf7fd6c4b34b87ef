/*
 * Fluent builder that collects a scene name and an ordered list of dependencies, then produces a
 * SceneDescription. Each Add method appends one dependency and returns the builder for chaining;
 * SceneManager loads them in this order and unloads them in reverse. The options-based overloads
 * create an options object, let the callback fill it, seal it, and only then construct the
 * dependency.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Turbine.Game.Scenes
{
    public class SceneDescriptionBuilder
    {
        public string SceneName { get; set; }
        public IList<SceneDependency> Dependencies { get; }

        public SceneDescriptionBuilder(string sceneName = null)
        {
            this.SceneName = sceneName;
            this.Dependencies = new List<SceneDependency>();
        }

        /// <summary>
        /// The name is validated only here, by the SceneDescription constructor, so a null or empty
        /// SceneName fails at Build and not earlier. The description wraps this builder's own list,
        /// so dependencies added after Build also appear in it.
        /// </summary>
        public SceneDescription Build()
        {
            return new SceneDescription(this.SceneName, this.Dependencies);
        }

        public SceneDescriptionBuilder AddCallbackDependency(
            Action loadAction,
            Action unloadAction = null)
        {
            this.Dependencies.Add(new CallbackSceneDependency(loadAction, unloadAction));
            return this;
        }

        public SceneDescriptionBuilder AddCallbackDependency(
            Action<CallbackSceneDependencyOptions> optionsBuilder)
        {
            CallbackSceneDependencyOptions options = new CallbackSceneDependencyOptions();

            // If the callback throws, nothing is added to the list.
            optionsBuilder(options);

            options.Seal();

            this.Dependencies.Add(new CallbackSceneDependency(options));

            return this;
        }

        public SceneDescriptionBuilder AddCoroutineDependency(
            Func<IEnumerator> loadCoroutine,
            Func<IEnumerator> unloadCoroutine = null)
        {
            this.Dependencies.Add(new CoroutineSceneDependency(loadCoroutine, unloadCoroutine));
            return this;
        }

        public SceneDescriptionBuilder AddCoroutineDependency(
            Action<CoroutineSceneDependencyOptions> optionsBuilder)
        {
            CoroutineSceneDependencyOptions options = new CoroutineSceneDependencyOptions();

            optionsBuilder(options);

            options.Seal();

            this.Dependencies.Add(new CoroutineSceneDependency(options));

            return this;
        }

        public SceneDescriptionBuilder AddAssetBundleDependencies(
            Action<AssetBundlesSceneDependencyOptions> optionsBuilder)
        {
            AssetBundlesSceneDependencyOptions options = new AssetBundlesSceneDependencyOptions();

            optionsBuilder(options);

            options.Seal();

            this.Dependencies.Add(new AssetBundlesSceneDependency(options));

            return this;
        }
    }
}
