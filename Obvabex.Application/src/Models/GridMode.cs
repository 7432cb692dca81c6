/*
 * Three grid enums: the page mode, what opened the grid view, and an insert position relative to
 * the selection or the document's start or end. GridMode and InsertToEnum carry Description keys.
 * GridMode and GridViewOpenSource default to None, and InsertToEnum defaults to BeforeSelected.
 */
using System.ComponentModel;

namespace Obvabex.Application.Models
{
    public enum GridMode
    {
        [Description("grid-mode")] 
        None,
        [Description("insert")] 
        Insert,
        [Description("extract")] 
        Extract,
        [Description("split")]
        Split
    };
    
    public enum GridViewOpenSource
    {
        None,
        ToolsMenu,
        GridToggle
    }
    
    public enum InsertToEnum
    {
        [Description("before-selected")] 
        BeforeSelected,
        [Description("after-selected")] 
        AfterSelected,
        [Description("start")] 
        Start,
        [Description("end")] 
        End
    };
}
