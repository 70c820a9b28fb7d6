/*
 * Describes a message dialog view model. It holds instruction and description text, accept and
 * cancel labels, an optional checkbox, an image with alt text, and hyperlinks for the description.
 * Read-only Has* flags report which parts are present, next to the usual screen lifecycle members.
 */
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media;
using JalreRio.Controls;

namespace Bookshelf.Shell.ViewModels
{
    public interface IMessageViewModel
    {
        string Instruction { get; set;}
        string Description { get; set;}
        string CancelText { get; set;}
        string AcceptText { get; set;}
        string CheckboxText { get; set;}
        /// <summary>
        /// Nullable, so the checkbox value has a third, null state besides checked and unchecked.
        /// </summary>
        bool? CheckboxValue { get; set;}
        ImageSource Image { get; set;}
        string ImageAltText { get; set;}
        string AutomationTitle { get;}
        bool HasInstruction { get;}
        bool HasDescription { get;}
        bool HasCheckbox { get;}
        bool HasAcceptButton { get;}
        bool HasCancelButton { get;}
        bool HasImage { get;}

        string DisplayName { get; set; }
        bool IsActive { get; }
        bool IsInitialized { get; }
        bool IsNotifying { get; set; }

        List<Hyperlink> DescriptionLinks { get; }
    }
}
