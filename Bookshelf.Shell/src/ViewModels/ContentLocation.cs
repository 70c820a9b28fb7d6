/*
 * Names where content comes from: the user's books, shared books or a custom location, numbered 0
 * to 2 in that order.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Properties;
using Bookshelf.Shell.Controls;
using Caliburn.Micro;
using JalreRio.Controls;
using Application = System.Windows.Application;

namespace Bookshelf.Shell.ViewModels
{
    public enum ContentLocation
    {
        MyBooks,
        SharedBooks,
        Custom
    };
}
