/*
 * Sets up object mapping and custom text forms for point types at startup. Register builds one
 * AutoMapper configuration from six profiles, adds the resulting mapper to the service collection
 * as a singleton, then calls AddCustomConverters. That method gives TypeSerializationHelper a pair
 * of lambdas per type: one turns a value into a JSON string, the other turns a string back into a
 * value. System.Drawing points and the library's integer and float points are stored as [x, y]
 * arrays or arrays of such pairs. System.Windows.Point entries can only be read, and they are read
 * as PointInt.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Jalsavo.DataVault.Entities.Base.Helpers;
using Jalsavo.ElementsHub.Endpoints.AvailableDevices.Satellite;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;
using Jalsavo.ElementsHub.Endpoints.Lifecycle.Satellite;
using Jalsavo.ElementsHub.Endpoints.Scan.Satellite;
using Jalsavo.ElementsHub.Endpoints.SystemCheck;
using Jalsavo.RilNetCalculations.Entities;

namespace Jalsavo.ElementsHub.Business.Mapper;

public static class MapperRegistration
{
    /// <summary>
    /// Must run while services are still being registered, because the mapper is added to
    /// builderServices.
    /// </summary>
    public static void Register(IServiceCollection builderServices)
    {
        // All six profiles go into one configuration, so a single mapper handles both the endpoint
        // DTOs and the business entities.
        var config = new MapperConfiguration(
            config =>
            {
                config.AddProfile<LifecycleMapperProfile>();
                config.AddProfile<SystemCheckDtoMapperProfile>();
                config.AddProfile<DeviceScanMapperProfile>();
                config.AddProfile<Business.Entities.DeviceMapperProfile>();
                config.AddProfile<AvailableDeviceMapperProfile>();
                config.AddProfile<ConnectedDeviceMapperProfile>();

                // With AllowNullCollections set, a null source collection maps to null instead of
                // being replaced by an empty collection.
                config.AllowNullCollections = true;
            });
        // CreateMapper returns IMapper, so AddSingleton registers the mapper under that interface
        // and one instance serves every request.
        var mapper = config.CreateMapper();

        builderServices.AddSingleton(mapper);

        // The converter registrations go to the static TypeSerializationHelper, not to
        // builderServices.
        AddCustomConverters();
    }

    /// <summary>
    /// Each registration pairs a writer with a reader. The writer rejects a value of the wrong
    /// runtime type with ArgumentException. The reader turns a null JSON result into a default
    /// value instead of failing.
    /// </summary>
    private static void AddCustomConverters()
    {
        // System.Drawing.Point
        TypeSerializationHelper.AddCustomSerializationByTypeName(
            "System.Drawing.Point",
            value =>
            {
                // Any other type, including null, reaches the throw below.
                if (value is Point p)
                {
                    // Point(3, 4) is written as "[3,4]", a plain two-element JSON array rather
                    // than an object with X and Y properties.
                    return Newtonsoft.Json.JsonConvert.SerializeObject(new[] { p.X, p.Y });
                }
                throw new ArgumentException("Value must be of type System.Drawing.Point.");
            },
            serialized =>
            {
                // Reading "null" gives no array, which yields Point(0, 0). An array with fewer
                // than two numbers makes the indexing below throw IndexOutOfRangeException.
                var values = Newtonsoft.Json.JsonConvert.DeserializeObject<int[]>(serialized!);
                return new Point(values != null ? values[0] : 0, values != null ? values[1] : 0);
            });
        
        TypeSerializationHelper.AddCustomSerializationByTypeName(
            "System.Drawing.Point[]",
            value =>
            {
                if (value is Point[] ptList)
                {
                    // Each point becomes its own pair, so [Point(1,2), Point(5,6)] is written as
                    // "[[1,2],[5,6]]", and an empty array gives "[]".
                    var arrayOfArrays = ptList.Select(p => new[] { p.X, p.Y }).ToArray();
                    return Newtonsoft.Json.JsonConvert.SerializeObject(arrayOfArrays);
                }
                throw new ArgumentException("Value must be of type System.Drawing.Point[].");
            },
            serialized =>
            {
                var arrayOfArrays = Newtonsoft.Json.JsonConvert.DeserializeObject<int[][]>(serialized!);
                // A null result gives an empty array rather than null, so the reader always
                // returns a collection.
                return arrayOfArrays == null ? 
                    Array.Empty<Point>() : 
                    arrayOfArrays.Select(pair => new Point(pair[0], pair[1])).ToArray();
            });
        
        TypeSerializationHelper.AddCustomSerializationByTypeName(
            "System.Collections.Generic.List`1[[System.Drawing.Point]]",
            value =>
            {
                // The check accepts List<Point> only, so a Point[] passed to this writer throws
                // ArgumentException.
                if (value is List<Point> ptList)
                {
                    var arrayOfArrays = ptList.Select(p => new[] { p.X, p.Y }).ToArray();
                    return Newtonsoft.Json.JsonConvert.SerializeObject(arrayOfArrays);
                }
                throw new ArgumentException("Value must be of type List<System.Drawing.Point>.");
            },
            serialized =>
            {
                var arrayOfArrays = Newtonsoft.Json.JsonConvert.DeserializeObject<int[][]>(serialized!);
                // Reading returns a List<Point>, matching the registered type, and null JSON gives
                // an empty list.
                return arrayOfArrays == null ? 
                    new List<Point>() : 
                    arrayOfArrays.Select(pair => new Point(pair[0], pair[1])).ToList();
            });

        // EOC - System.Drawing.Point
        
        
        // RilNetCalculations.Entities.PointInt
        TypeSerializationHelper.AddCustomSerialization<PointInt>(
            value =>
            {
                // This uses the same [x, y] form as System.Drawing.Point, but it is keyed by the
                // generic type argument instead of a type-name string.
                if (value is PointInt p)
                {
                    return Newtonsoft.Json.JsonConvert.SerializeObject(new[] { p.X, p.Y });
                }
                throw new ArgumentException("Value must be of type PointInt.");
            },
            serialized =>
            {
                var values = Newtonsoft.Json.JsonConvert.DeserializeObject<int[]>(serialized!);
                // As with System.Drawing.Point, null JSON gives PointInt(0, 0).
                return new PointInt(values != null ? values[0] : 0, values != null ? values[1] : 0);
            });
        
        TypeSerializationHelper.AddCustomSerialization<PointInt[]>(
            value =>
            {
                if (value is PointInt[] ptList)
                {
                    var arrayOfArrays = ptList.Select(p => new[] { p.X, p.Y }).ToArray();
                    return Newtonsoft.Json.JsonConvert.SerializeObject(arrayOfArrays);
                }
                throw new ArgumentException("Value must be of type PointInt[].");
            },
            serialized =>
            {
                var arrayOfArrays = Newtonsoft.Json.JsonConvert.DeserializeObject<int[][]>(serialized!);
                // A null result reads back as an empty PointInt array.
                return arrayOfArrays == null ? 
                    Array.Empty<PointInt>() : 
                    arrayOfArrays.Select(pair => new PointInt(pair[0], pair[1])).ToArray();
            });
        
        TypeSerializationHelper.AddCustomSerialization<List<PointInt>>(
            value =>
            {
                if (value is List<PointInt> ptList)
                {
                    var arrayOfArrays = ptList.Select(p => new[] { p.X, p.Y }).ToArray();
                    return Newtonsoft.Json.JsonConvert.SerializeObject(arrayOfArrays);
                }
                throw new ArgumentException("Value must be of type List<PointInt>.");
            },
            serialized =>
            {
                var arrayOfArrays = Newtonsoft.Json.JsonConvert.DeserializeObject<int[][]>(serialized!);
                // A null result reads back as an empty List<PointInt>, never as null.
                return arrayOfArrays == null ? 
                    new List<PointInt>() : 
                    arrayOfArrays.Select(pair => new PointInt(pair[0], pair[1])).ToList();
            });
        
        // IList<PointInt> is read back into a List<PointInt>, which satisfies the interface.
        TypeSerializationHelper.AddCustomSerialization<IList<PointInt>>(
            value =>
            {
                if (value is IList<PointInt> ptList)
                {
                    var arrayOfArrays = ptList.Select(p => new[] { p.X, p.Y }).ToArray();
                    return Newtonsoft.Json.JsonConvert.SerializeObject(arrayOfArrays);
                }
                throw new ArgumentException("Value must be of type IList<PointInt>.");
            },
            serialized =>
            {
                var arrayOfArrays = Newtonsoft.Json.JsonConvert.DeserializeObject<int[][]>(serialized!);
                return arrayOfArrays == null ?
                    new List<PointInt>() :
                    arrayOfArrays.Select(pair => new PointInt(pair[0], pair[1])).ToList();
            });
        
        TypeSerializationHelper.AddCustomSerialization<IEnumerable<PointInt>>(
            value =>
            {
                if (value is IEnumerable<PointInt> ptList)
                {
                    // ToArray enumerates the sequence once, in full, before serializing.
                    var arrayOfArrays = ptList.Select(p => new[] { p.X, p.Y }).ToArray();
                    return Newtonsoft.Json.JsonConvert.SerializeObject(arrayOfArrays);
                }
                throw new ArgumentException("Value must be of type IEnumerable<PointInt>.");
            },
            serialized =>
            {
                var arrayOfArrays = Newtonsoft.Json.JsonConvert.DeserializeObject<int[][]>(serialized!);
                // IEnumerable<PointInt> reads back as an array, while IList<PointInt> reads back
                // as a List. Both hold the same pairs.
                return arrayOfArrays == null ?
                    Array.Empty<PointInt>() :
                    arrayOfArrays.Select(pair => new PointInt(pair[0], pair[1])).ToArray();
            });
        // EOC - RilNetCalculations.Entities.PointInt
        
        
        // RilNetCalculations.Entities.PointFloat
        TypeSerializationHelper.AddCustomSerialization<PointFloat>(
            value =>
            {
                if (value is PointFloat pf)
                {
                    // PointFloat pairs are written as JSON numbers, so PointFloat(1.5f, 2.5f)
                    // becomes "[1.5,2.5]".
                    return Newtonsoft.Json.JsonConvert.SerializeObject(new[] { pf.X, pf.Y });
                }
                throw new ArgumentException("Value must be of type PointFloat.");
            },
            serialized =>
            {
                // The reader uses float[], so integer JSON such as "[1,2]" also loads, as 1f and
                // 2f.
                var values = Newtonsoft.Json.JsonConvert.DeserializeObject<float[]>(serialized!);
                // Null JSON gives PointFloat(0, 0).
                return new PointFloat(values != null ? values[0] : 0f, values != null ? values[1] : 0f);
            });
        
        TypeSerializationHelper.AddCustomSerialization<PointFloat[]>(
            value =>
            {
                if (value is PointFloat[] ptList)
                {
                    var arrayOfArrays = ptList.Select(p => new[] { p.X, p.Y }).ToArray();
                    // Float lists use the same nested form as the integer ones, for example
                    // "[[1.5,2.5],[3.5,4.5]]".
                    return Newtonsoft.Json.JsonConvert.SerializeObject(arrayOfArrays);
                }
                throw new ArgumentException("Value must be of type PointFloat[].");
            },
            serialized =>
            {
                var arrayOfArrays = Newtonsoft.Json.JsonConvert.DeserializeObject<float[][]>(serialized!);
                return arrayOfArrays == null ? 
                    Array.Empty<PointFloat>() : 
                    arrayOfArrays.Select(pair => new PointFloat(pair[0], pair[1])).ToArray();
            });
        
        TypeSerializationHelper.AddCustomSerialization<List<PointFloat>>(
            value =>
            {
                if (value is List<PointFloat> ptList)
                {
                    var arrayOfArrays = ptList.Select(p => new[] { p.X, p.Y }).ToArray();
                    return Newtonsoft.Json.JsonConvert.SerializeObject(arrayOfArrays);
                }
                throw new ArgumentException("Value must be of type List<PointFloat>.");
            },
            serialized =>
            {
                var arrayOfArrays = Newtonsoft.Json.JsonConvert.DeserializeObject<float[][]>(serialized!);
                // A null result gives an empty List<PointFloat> rather than null.
                return arrayOfArrays == null ? 
                    new List<PointFloat>() : 
                    arrayOfArrays.Select(pair => new PointFloat(pair[0], pair[1])).ToList();
            });
        
        TypeSerializationHelper.AddCustomSerialization<IList<PointFloat>>(
            value =>
            {
                if (value is IList<PointFloat> ptList)
                {
                    var arrayOfArrays = ptList.Select(p => new[] { p.X, p.Y }).ToArray();
                    return Newtonsoft.Json.JsonConvert.SerializeObject(arrayOfArrays);
                }
                throw new ArgumentException("Value must be of type IList<PointFloat>.");
            },
            serialized =>
            {
                var arrayOfArrays = Newtonsoft.Json.JsonConvert.DeserializeObject<float[][]>(serialized!);
                return arrayOfArrays == null ?
                    new List<PointFloat>() :
                    arrayOfArrays.Select(pair => new PointFloat(pair[0], pair[1])).ToList();
            });
        
        TypeSerializationHelper.AddCustomSerialization<IEnumerable<PointFloat>>(
            value =>
            {
                if (value is IEnumerable<PointFloat> ptList)
                {
                    var arrayOfArrays = ptList.Select(p => new[] { p.X, p.Y }).ToArray();
                    return Newtonsoft.Json.JsonConvert.SerializeObject(arrayOfArrays);
                }
                throw new ArgumentException("Value must be of type IEnumerable<PointFloat>.");
            },
            serialized =>
            {
                var arrayOfArrays = Newtonsoft.Json.JsonConvert.DeserializeObject<float[][]>(serialized!);
                // IEnumerable<PointFloat> reads back as an array, as the integer version does.
                return arrayOfArrays == null ?
                    Array.Empty<PointFloat>() :
                    arrayOfArrays.Select(pair => new PointFloat(pair[0], pair[1])).ToArray();
            });
        // EOC - RilNetCalculations.Entities.PointFloat
        
        // System.Windows.Point
        TypeSerializationHelper.AddCustomSerializationByTypeName(
            "System.Windows.Point",
            _ => throw new NotSupportedException("Converting from System.Windows.Point is not supported"),
            serialized =>
            {
                // Only reading is supported, because the writer throws NotSupportedException. The
                // stored text is a quoted "x,y" string such as "\"3,4\"". Trimming the quotes and
                // splitting on the comma gives the two parts of PointInt(3, 4). Convert.ToInt32
                // accepts only whole numbers, so "3.5,4" throws FormatException.
                var xy = serialized.Trim('"').Split(',');
                
                // The result is a PointInt, not a System.Windows.Point, so reading converts
                // Windows points into the library's integer point.
                return new PointInt(Convert.ToInt32(xy[0]), Convert.ToInt32(xy[1]));
            });
        
        TypeSerializationHelper.AddCustomSerializationByTypeName(
            "System.Collections.Generic.List`1[[System.Windows.Point]]",
            _ => throw new NotSupportedException("Converting from System.Collections.Generic.List`1[[System.Windows.Point]] is not supported"),
            serialized =>
            {
                // Here the JSON is an array of such strings, for example ["1,2","5,6"], which is
                // read into a List<PointInt> holding (1,2) and (5,6). Null JSON gives an empty
                // list.
                var lst = Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<string>>(serialized!)?.ToList();
                
                return lst == null ? 
                    new List<PointInt>() : 
                    lst.Select(pairString => pairString.Trim('"').Split(','))
                        .Select(pair => new PointInt(Convert.ToInt32(pair[0]), Convert.ToInt32(pair[1])))
                        .ToList();
            });
        
        TypeSerializationHelper.AddCustomSerializationByTypeName(
            "System.Windows.Point[]",
            _ => throw new NotSupportedException("Converting from System.Windows.Point[] is not supported"),
            serialized =>
            {
                // This reads the same string format as the list form, but fills a PointInt[] of
                // equal length in a loop.
                var lst = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(serialized!);
                if (lst == null) return Array.Empty<PointInt>();

                var points = new PointInt[lst.Length];
                for (var i = 0; i < lst.Length; i++)
                {
                    var pairString = lst[i];
                    // Each entry is trimmed of surrounding quotes before splitting. An entry
                    // without a comma makes pair[1] throw IndexOutOfRangeException.
                    var pair = pairString.Trim('"').Split(',');
                    points[i] = new PointInt(Convert.ToInt32(pair[0]), Convert.ToInt32(pair[1]));
                }
                
                return points;
            });
        // EOC - System.Windows.Point
    }
}
