using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvelin.VALRETEC.VELRANEX.Client.Framework.DeviceManagement
{
    /// <summary>
    /// Object holds folder info of device object parameters.
    /// </summary>
    public class ParameterFolder : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Index of folder.
        /// </summary>
        public int? Index
        {
            // Null when the folder was built without an index.
            get { return _index; }
        }

        /// <summary>
        /// Name of folder.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    // Raises the event only on an actual change, so setting the same value again
                    // is silent.
                    NotifyPropertyChanged(BindingDictionary.ParameterFolder.Name);
                }
            }
        }

        /// <summary>
        /// CCSP URI of folder.
        /// </summary>
        public string Uri
        {
            get { return _uri; }
        }

        /// <summary>
        /// Flag to indicate folder should be expanded.
        /// </summary>
        public bool ToExpand = false;

        /// <summary>
        /// Flag to indicate folder should be selected.
        /// </summary>
        public bool ToSelect = false;

        /// <summary>
        /// Flag indicates if this folder has visible parameters. This
        /// property is controlled by DeviceViewMode.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    NotifyPropertyChanged(BindingDictionary.ParameterFolder.IsVisible);
                }
            }
        }

        //Cache all uri in folder and its subfolders. This is used for
        //setting initial view visibility.
        private List<string> _uriList = new List<string>();

        /// <summary>
        /// List of HCS uri of all parameters defined in folder.
        /// </summary>
        public string[] UriList
        {
            // Returns a copy, so callers cannot change the cached list.
            get { return _uriList.ToArray(); }
        }

        //Key: uri, value: visible?
        private Dictionary<string, bool> _visibleMap = new Dictionary<string, bool>();

        /// <summary>
        /// Counts visible parameters in this folder and all its subfolders, because parents are
        /// also incremented for each visible child parameter.
        /// </summary>
        private int? _index;
        private string _name;
        private string _uri;
        private bool _isVisible;
        /// <summary>
        /// Counts visible parameters in this folder and all its subfolders, because parents are
        /// also incremented for each visible child parameter.
        /// </summary>
        private int _visibleParameterCount = 0;
        public ParameterFolder(string name, string uri)
        {
            _index = null;
            _name = name;
            _uri = uri;
        }

        public ParameterFolder(int index, string name, string uri)
        {
            _index = index;
            _name = name;
            _uri = uri;
        }

        ///<summary>
        ///Set initial visibility.
        ///</summary>
        ///<param name="uri">uri of parameter.</param>
        ///<param name="visible">flag to visible.</param>
        ///<param name="currentNode">current tree node.</param>
        public void SetInitialVisibility(string uri, bool visible, TreeNode<ParameterFolder> currentNode)
        {           
            // The first report for a uri wins. Later calls for the same uri are ignored, so they
            // cannot count it twice.
            if (_visibleMap.ContainsKey(uri)) return;
            _visibleMap.Add(uri, visible);
            _uriList.Add(uri);

            //If visible, set all parents' visible count and visibility
            if (visible)
            {
                // Each visible uri adds one to this folder and to every ancestor. Example: one
                // visible uri two levels down gives this folder, its parent and the root a count
                // of 1 each.
                _visibleParameterCount++;
                IsVisible = true;

                while (currentNode.Parent != null)
                {
                    currentNode = currentNode.Parent;
                    currentNode.Value._visibleParameterCount++;
                    currentNode.Value.IsVisible = true;
                }
            }
            else
            {
                // A hidden uri never lowers any count. It only marks the folder hidden when
                // nothing visible has been counted yet.
                if (_visibleParameterCount != 0) return;
                IsVisible = false;

                while (currentNode.Parent != null)
                {
                    currentNode = currentNode.Parent;
                    // An ancestor is hidden only if its own count is still zero. Siblings that are
                    // visible keep it shown.
                    if (currentNode.Value._visibleParameterCount == 0)
                        currentNode.Value.IsVisible = false;
                }
            }                
        }

        /// <summary>
        /// Tests if folder has uri.
        /// </summary>
        /// <param name="uri">query uri.</param>
        /// <returns>true or not.</returns>
        public bool HasParameterUri(string uri)
        {
            return _visibleMap.ContainsKey(uri);
        }

        /// <summary>
        /// Tests if folder contains visible parameters.
        /// </summary>
        /// <returns>true or not.</returns>
        public bool ContainsVisibleParameters()
        {
            return _visibleMap.Any(p => p.Value);                
        }
        
        /// <summary>
        /// Called by DeviceViewMode to adjust folder layout when parameter's visibility is changed.
        /// </summary>
        /// <param name="uri">uri of parameter.</param>
        /// <param name="visible">flag to visible.</param>
        /// <param name="currentNode">current tree node.</param>
        public bool UpdateVisibility(string uri, bool visible, TreeNode<ParameterFolder> currentNode)
        {
            // Uris that were not first registered through SetInitialVisibility are ignored.
            if (!_visibleMap.ContainsKey(uri)) return false;

            // Acts only on a real change, so repeated calls cannot shift the counts.
            if (_visibleMap[uri] != visible)
            {
                //Update itself visibility
                _visibleMap[uri] = visible;
                // Adds or subtracts one here and at every ancestor, so each count stays equal to
                // the visible uris beneath that folder.
                _visibleParameterCount += (visible) ? 1 : -1;

                //Update all parents folder visibility
                while (currentNode.Parent != null)
                {
                    currentNode = currentNode.Parent;
                    currentNode.Value._visibleParameterCount += (visible) ? 1 : -1;
                    currentNode.Value.IsVisible = (currentNode.Value._visibleParameterCount == 0) ? false : true;
                }

                // This folder's flag is set last. Its count was already changed above.
                IsVisible = (_visibleParameterCount == 0) ? false : true;
                return true;
            }
            return false;
        }
    }
}
