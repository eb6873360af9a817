/*
 * Pairs a file property name with its expected value: "Product Name" with the product string and
 * "Original FileName" with the executable name.
 */
using System;

namespace Torritix.Obviria.Update.Operations
{
    public static class AdrConstants
    {
        internal const String PROPERTY_PRODUCT_NAME = "Product Name";
        internal const String PROPERTY_ORIGINAL_FILENAME = "Original FileName";

        internal const String VALUE_PRODUCT_NAME = "Command Deploy Driver Pack";
        internal const String VALUE_ORIGINAL_FILENAME = "DUPFramework.exe";
    }
}
