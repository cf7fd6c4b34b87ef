/*
 * Base for UI buttons tied to one CombatMapGenerator. On Start it checks both inspector links,
 * wires the button's click to the abstract OnClicked, and subscribes four virtual hooks to the
 * generator's load-start, load-complete, generation-start and generation-complete notifications.
 * OnDestroy removes those same four subscriptions so a destroyed button is not called back.
 * Subclasses override only the hooks they need; the defaults do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.MapGeneration
{
    /// <summary>
    /// A convenience abstract base class for UI buttons that interact with the 
    /// map generator.
    /// </summary>
    public abstract class CombatMapGeneratorRegisteredButton : MonoBehaviour
    {
        [SerializeField] private CombatMapGenerator m_mapGenerator;
        [SerializeField] private Button m_button;

        protected CombatMapGenerator MapGenerator
        {
            get { return m_mapGenerator; }
        }

        protected Button UiButton
        {
            get { return m_button; }
        }

        /// <summary>
        /// Throws if either serialized link is unset, before any subscription is made, so a
        /// misconfigured object registers nothing. Overrides must call base.Start to get this
        /// wiring.
        /// </summary>
        protected virtual void Start()
        {
            if (null == m_mapGenerator)
            {
                throw new Exception("Error: No map generator linked to " + gameObject.name);
            }

            if (null == m_button)
            {
                throw new Exception("Error: No button linked to " + gameObject.name);
            }

            RegisterClickListener();
            RegisterLoadCompleteEvent();
            RegisterLoadStartEvent();
            RegisterOnGenerationStarted();
            RegisterOnMapGenerated();
        }

        protected void RegisterLoadCompleteEvent()
        {
            m_mapGenerator.RegisterForLoadCompleteEvent(OnLoadComplete);
        }
        protected void RegisterLoadStartEvent()
        {
            m_mapGenerator.RegisterForLoadStartEvent(OnLoadStart);
        }

        protected void RegisterOnMapGenerated()
        {
            m_mapGenerator.RegisterOnMapGenerated(OnMapGenerated);
        }

        protected void RegisterOnGenerationStarted()
        {
            m_mapGenerator.RegisterOnMapGenerationStart(OnMapGenerationStarted);
        }

        private void RegisterClickListener()
        {
            // Removing first keeps a repeated call from adding OnClicked twice, which would run
            // the click action twice per press.
            m_button.onClick.RemoveListener(OnClicked);
            m_button.onClick.AddListener(OnClicked);
        }

        protected virtual void OnDestroy()
        {
            // The null check covers an object destroyed with no generator linked. Each
            // deregistration must name the same method group passed during Start for the removal
            // to match.
            if (null != m_mapGenerator)
            {
                m_mapGenerator.DeregisterForLoadCompleteEvent(OnLoadComplete);
                m_mapGenerator.DeregisterForLoadStartEvent(OnLoadStart);
                m_mapGenerator.UnregisterOnMapGenerated(OnMapGenerated);
                m_mapGenerator.UnregisterOnMapGenerationStart(OnMapGenerationStarted);
            }
        }

        protected virtual void OnLoadStart()
        {
           
        }

        protected virtual void OnLoadComplete()
        {
            
        }

        protected virtual void OnMapGenerated()
        {
          
        }

        protected virtual void OnMapGenerationStarted()
        {
            
        }

        public abstract void OnClicked();
    }
}
