/*
 * Describes a license-agreement view model: whether the agreement exists and has been accepted,
 * and its RTF text. It also carries screen lifecycle members: display name, activation,
 * initialization and change notification.
 */
using System.IO;
using System.Management;
using System.Windows;
using Bookshelf.Base;
using Bookshelf.Shell.Browser;
using Bookshelf.Shell.Controls;
using Bookshelf.Shell.Events;
using Caliburn.Micro;
using JalreRio.Controls;
using Stream = System.IO.Stream;
using System.Windows.Controls;

namespace Bookshelf.Shell.ViewModels
{
    public interface IEulaViewModel
    {
        bool EulaExists {get;}
        bool EulaAccepted {get;}
        string EulaRtf {get; set;}
        string DisplayName { get; set; }
        bool IsActive { get; }
        bool IsInitialized { get; }
        bool IsNotifying { get; set; }
    }
}
