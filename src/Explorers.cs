/*
 * Keeps one ExplorerWrapper per open Outlook explorer window, keyed by the wrapper's Guid. The
 * constructor wraps windows already open and then subscribes to new ones. Each wrapper's Closed
 * callback removes its entry.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace ralvario
{
    public class Explorers
    {
        public Explorers(Microsoft.Office.Interop.Outlook.Explorers explorers)
        {
            _WrappedExplorers = new Dictionary<System.Guid, ExplorerWrapper>();
            _Explorers = explorers;
            // Outlook collections are 1-based; existing windows are wrapped before NewExplorer is
            // hooked.
            for (int i = 1; i <= _Explorers.Count; i++)
            {
                _Explorers_NewExplorer(_Explorers[i]);
            }
            _Explorers.NewExplorer += new ExplorersEvents_NewExplorerEventHandler(_Explorers_NewExplorer);
        }
        ~Explorers()
        {
            _WrappedExplorers.Clear();
            _Explorers = null;
        }
        private void _Explorers_NewExplorer(Explorer Explorer)
        {
            ExplorerWrapper wrapper = new ExplorerWrapper(Explorer);
            wrapper.Closed += new WrapperClosedDelegate(wrappedObject_Closed);
            // Indexer assignment replaces an entry with the same Guid instead of throwing.
            _WrappedExplorers[wrapper.Id] = wrapper;
        }
        private void wrappedObject_Closed(System.Guid id)
        {
            _WrappedExplorers.Remove(id);
        }
        private Microsoft.Office.Interop.Outlook.Explorers _Explorers;
        private Dictionary<System.Guid, ExplorerWrapper> _WrappedExplorers;
    }
}
