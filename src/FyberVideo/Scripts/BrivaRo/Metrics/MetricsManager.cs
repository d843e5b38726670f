// The maker's BrivaRo metrics: hands each event to every metrics module (each MetricsModule class that the loaded
// code holds, one of each, started when the manager wakes).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BrivaRo.Metrics
{
    public class MetricsManager : SingletonMonoBehaviour<MetricsManager>
    {
        /// <summary>
        /// Filled once in Awake. Every event, pause and dispose is forwarded to the modules in the
        /// order they were found.
        /// </summary>
        private readonly List<MetricsModule> m_Modules = new List<MetricsModule>();

        public override void Awake()
        {
            base.Awake();
            // A second manager leaves the first as Instance and returns here, so modules are
            // created only once.
            if (Instance != this)
            {
                return;
            }
            // Only the assemblies loaded at wake time are scanned, so a module in an assembly
            // loaded later is not found.
            foreach (Assembly lAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] lTypes;
                try
                {
                    lTypes = lAssembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // When some types cannot load, the exception still carries the rest, with
                    // nulls where loading failed; hence the null check below.
                    lTypes = e.Types;
                }
                foreach (Type lType in lTypes)
                {
                    // Activator needs a concrete subclass with a public parameterless constructor.
                    if (lType != null && lType.IsSubclassOf(typeof(MetricsModule)) && !lType.IsAbstract && lType.GetConstructor(Type.EmptyTypes) != null)
                    {
                        MetricsModule lModule = (MetricsModule)Activator.CreateInstance(lType);
                        // Each module is initialised before it joins the list, so it receives no
                        // event before Init.
                        lModule.Init();
                        m_Modules.Add(lModule);
                    }
                }
            }
        }

        private void OnApplicationPause(bool pPaused)
        {
            foreach (MetricsModule lModule in m_Modules)
            {
                lModule.ApplicationPaused(pPaused);
            }
        }

        private void OnDestroy()
        {
            foreach (MetricsModule lModule in m_Modules)
            {
                lModule.Dispose();
            }
            // Because the list is cleared after disposal, events logged later reach no module.
            m_Modules.Clear();
        }

        // Before the manager wakes, events are dropped.
        public static void LogEvent(string pCategory, string pName, Dictionary<string, object> pParams = null)
        {
            if (Instance == null)
            {
                return;
            }
            foreach (MetricsModule lModule in Instance.m_Modules)
            {
                lModule.LogEvent(pCategory, pName, pParams);
            }
        }

        public static void Log(string pMessage)
        {
            Debug.Log("[Metrics]" + pMessage);
        }
    }
}
