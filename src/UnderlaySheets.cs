using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Underlay
{
    // this class manages the Items for CAD drawings, PDFs and DWFs
    // Notes: UnderlayItems are reached through a collection, but some
    // callers need them as an array.  In .NET a collection is not an array.
    // To avoid copying UnderlayItems where possible, there are two constructors.


    class UnderlaySheets : IDisposable
    {
        enum DataTypes { Array, Collection }

        // this IEnumerable collection item is kind of List and is used 
        // to access the DWF and PDF sheets This does not appear to be 
        // readonly as we can write values in its items.  

        UnderlayItemCollection _itemCollection;
        UnderlayItem[] _itemArray;
        List<UnderlayItem> _disposableItems;
        DataTypes _dataType;
        UnderlayFile _file;

        // we need to dispose of the collection as it maintains
        // a reference to the UnderlayFile that it was pulled from
        public void Dispose()
        {
            if (_itemArray != null)
            {
                foreach(UnderlayItem item in _itemArray)
                {
                    if(null != item)
                    {
                        item.Dispose();
                    }
                }
                _itemArray = null;
            }
            if (_itemCollection != null)
            {
                _itemCollection = null;
                if (_disposableItems != null)
                {
                    foreach (UnderlayItem item in _disposableItems)
                        item.Dispose();
                }
            }

            if (null != _file)
            {
                _file.Dispose();
            }
        }


    public UnderlaySheets(UnderlayItem[] items)
        {
            _itemArray = items;
            _dataType = DataTypes.Array;
        }

        public UnderlaySheets(UnderlayFile file, UnderlayItemCollection items)
        {
            _itemCollection = items;
            _dataType = DataTypes.Collection;
            _file = file;
        }

        // duplicate the Array API 
        public int Count
        {
            get
            {
                int count = 0;
                if (_dataType == DataTypes.Array && _itemArray != null)
                {
                    count = _itemArray.Length;
                }
                else if (_itemCollection != null)
                {
                    count = _itemCollection.Count;
                }
                return count;
            }
        }

        public int Length
        {
            get
            {
                return Count;
            }
        }
        
        public UnderlayItem this[int i] { 
            get
            {
                if(i < 0 || i >= Count)
                {
                    return null;
                }
                UnderlayItem item = null;
                if (_dataType == DataTypes.Array && _itemArray != null)
                {
                    item = _itemArray[i];
                }
                else if (_itemCollection != null)
                {
                    if (_disposableItems == null)
                    {
                        _disposableItems = new List<UnderlayItem>();
                    }
                    item = _itemCollection[i];
                    _disposableItems.Add(item);
                }
                return item;
            }
        }

        public void CopyTo(UnderlayItem[] array, int index)
        {
            if(index < 0 || index >= array.Length)
            {
                return;
            }
            if (_dataType == DataTypes.Array && _itemArray != null)
            {
                _itemArray.CopyTo(array, index);
                return;
            }
            if (_itemCollection != null)
            {
                _itemCollection.CopyTo(array, index);
                return;
            }
        }

        public IEnumerator GetEnumerator()
        {
            IEnumerator enumerator=null;
            if (_dataType == DataTypes.Array && _itemArray != null)
            {
                 enumerator = _itemArray.GetEnumerator();
            }
            else if (_itemCollection != null)
            {
                 enumerator = _itemCollection.GetEnumerator();
            }
            return enumerator;
        }
    }
}
