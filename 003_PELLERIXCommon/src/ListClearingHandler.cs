namespace PELLERIX.Common
{
    /// <summary>
    /// Raised by ObservableCollectionEx with itself before its items are cleared
    /// </summary>
    public delegate void ListClearingHandler<T>(ObservableCollectionEx<T> sender);
}
