// Stand-in for unity-toolbar-extender: the handlers that draw on the left of the editor's toolbar;
// the host calls them in each GUI pass.
using System;
using System.Collections.Generic;

namespace UnityToolbarExtender
{
    public static class ToolbarExtender
    {
        public static readonly List<Action> LeftToolbarGUI = new List<Action>();
    }
}
