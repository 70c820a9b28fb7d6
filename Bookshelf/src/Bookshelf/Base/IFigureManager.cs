using System;
using System.Collections.Generic;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Base
{
    /// <summary>The figures of a book, filtered by words and by the part of the book (scope) they are in.</summary>
    public interface IFigureManager
    {
        event EventHandler FigureListUpdated;
        IBook Book { get; }
        bool HasFigures { get; }
        int FigureCount { get; }
        int ScopeID { set; }
        void Filter(string inText);
        Dictionary<int, string> GetScope();
        Dictionary<int, string> GetOutline(uint inIndex);
        bool IsTable(uint inIndex);
        IFigure MakeFigure(uint inIndex);
        void Dispose();
    }
}
