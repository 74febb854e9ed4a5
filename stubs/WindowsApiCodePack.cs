// Stand-in for the Windows API Code Pack shell and taskbar parts (no Windows shell here): the taskbar application id and the jump list are kept in memory and nothing is shown.
using System;
using System.Collections.Generic;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public struct IconReference
    {
        public IconReference(string moduleName, int resourceId)
        {
            ModuleName = moduleName;
            ResourceId = resourceId;
        }

        public string ModuleName { get; set; }
        public int ResourceId { get; set; }
    }
}

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    using Microsoft.WindowsAPICodePack.Shell;

    public class TaskbarManager
    {
        public static TaskbarManager Instance { get; } = new TaskbarManager();
        /// <summary>
        /// Setting this only stores the string, where the Code Pack sets the process's explicit
        /// AppUserModelID through the shell; left unset, it gives null.
        /// </summary>
        public string ApplicationId { get; set; }
    }

    public enum JumpListKnownCategoryType { Neither = 0, Recent = 1, Frequent = 2 }

    public interface IJumpListItem
    {
        string Path { get; set; }
    }

    public class JumpListLink : IJumpListItem
    {
        public JumpListLink(string pathValue, string titleValue)
        {
            Path = pathValue;
            Title = titleValue;
        }

        public string Title { get; set; }
        public string Path { get; set; }
        public string Arguments { get; set; }
        public IconReference IconReference { get; set; }
    }

    public class JumpListCustomCategory
    {
        public JumpListCustomCategory(string categoryName) => Name = categoryName;

        public string Name { get; set; }
        public List<IJumpListItem> Items { get; } = new List<IJumpListItem>();

        public void AddJumpListItems(params IJumpListItem[] items) => Items.AddRange(items);
    }

    public class JumpList
    {
        readonly List<JumpListCustomCategory> pendingCategories = new List<JumpListCustomCategory>();

        JumpList(string appId) => AppId = appId;

        // The list that the shell would show for each application id, as of the last Refresh.
        public static Dictionary<string, JumpList> Applied { get; } = new Dictionary<string, JumpList>();

        public static JumpList CreateJumpList() => new JumpList(TaskbarManager.Instance.ApplicationId);

        public string AppId { get; }
        public JumpListKnownCategoryType KnownCategoryToDisplay { get; set; } = JumpListKnownCategoryType.Recent;
        public List<IJumpListItem> UserTasks { get; } = new List<IJumpListItem>();
        public IReadOnlyList<JumpListCustomCategory> CustomCategories { get; private set; } = new JumpListCustomCategory[0];

        public void AddCustomCategories(params JumpListCustomCategory[] customCategories) => pendingCategories.AddRange(customCategories);

        public void ClearAllUserTasks() => UserTasks.Clear();

        public void Refresh()
        {
            // Nothing reaches the shell. Refresh only copies the pending categories and files this
            // list in Applied under its id, with a null id under the empty string, where the Code
            // Pack commits the list to the Windows taskbar.
            CustomCategories = pendingCategories.ToArray();
            lock (Applied)
                Applied[AppId ?? string.Empty] = this;
        }
    }
}
