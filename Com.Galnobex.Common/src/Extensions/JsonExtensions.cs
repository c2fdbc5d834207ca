/*
 * Converts objects to JSON strings and files and back with System.Text.Json, reads HTTP listener
 * request bodies, and re-indents raw JSON text. ToJsonFile goes through ToJson, and FromJsonFile
 * and FromRequest go through FromJson, so all of them share its options and error handling. Errors
 * are logged rather than thrown: string and object results become null, and file writes report a
 * SaveResult. Options are built anew on each call.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Com.Galnobex.Common.Definitions;
using Com.Galnobex.Common.Json;
using Com.Galnobex.Common.Pattern;

namespace Com.Galnobex.Common.Extensions
{
    #pragma warning disable CS8604
    public static class JsonExtensions
    {
        public static string? ToJson(this object graph, bool format = true, bool wrapInArray = false) 
        {
            if (graph == null)
                return null;
            
            try
            {
                // Null-valued properties are left out of the output.
                JsonSerializerOptions options = new () { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
                if (format)
                    options.WriteIndented = true;
                string ret = JsonSerializer.Serialize(graph, options);
                // Wrapping turns a single object into a one-element array, for example {"a":1}
                // into [{"a":1}].
                if(wrapInArray)
                    ret = "[" + ret + "]";
                return ret;
            }
            catch (Exception ex)
            {
               GenericLogger.Logger.ExceptionCallerLog(ex, "Exception during serialization");
            }

            return null;
        }

        /// <summary>
        /// Translate the HttpListenerRequest into the input string and the deserialized object.
        /// </summary>
        public static (string? InputString, T? InputTemplateObject) FromRequest<T, TC>(this HttpListenerRequest self)
            where T : class
            where TC : class, T
        {
            if (self == null)
                return (null, null);
            
            var inputString = string.Empty; 
            try
            {
                // ContentLength64 is -1 when the length is unknown, so the body is then read to its
                // end.
                long length = self.ContentLength64;
                using MemoryStream body = new ();
                byte[] buffer = new byte[81920];
                // A known length caps the total read; an unknown length of -1 reads until the
                // stream ends.
                long remaining = length < 0 ? long.MaxValue : length;
                while (remaining > 0)
                {
                    // Reads are capped by the bytes still expected; for example, a length of
                    // 100000 reads up to 81920, then 18080.
                    int read = self.InputStream.Read(buffer, 0, (int)Math.Min(buffer.Length, remaining));
                    // The loop stops at end of stream even if fewer bytes arrived than declared.
                    if (read <= 0)
                        break;
                    body.Write(buffer, 0, read);
                    remaining -= read;
                }
                // GetBuffer can be larger than the written data, so decoding is bounded by
                // body.Length.
                inputString = Encoding.UTF8.GetString(body.GetBuffer(), 0, (int)body.Length);
                // The type constraints require TC to be a class deriving from T, and this
                // converter is passed into FromJson.
                T? inputObject = inputString.FromJson<T>(new JsonConcreteConverter<T, TC>());
                return (inputString, inputObject);
            }
            catch (Exception ex)
            {
                // The log includes whatever body text was read before the failure.
                GenericLogger.Logger.ExceptionCallerLog(ex, $"Exception during deserialization\n{inputString}");
            }

            return (null, null);
        }

        
        public static T? FromJson<T>(this string? self, params JsonConverter[] converters) where T : class
        {
            if (self == null)
                return null;
            
            try
            {
                JsonSerializerOptions jsonOptions = new () { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
                // Converters are added in the order given.
                foreach (JsonConverter conv in converters)
                    jsonOptions.Converters.Add(conv);
                return JsonSerializer.Deserialize<T>(self, jsonOptions);
                
            }
            catch (Exception ex)
            {
                GenericLogger.Logger.ExceptionCallerLog(ex, $"Exception during deserialization\n{self}");
            }

            return null;
        }
        
        public static SaveResult ToJsonFile(this object graph, string path)
        {
            try
            {
                string? json = graph.ToJson();
                // When serialization gives no text, no file is written and NoData is returned;
                // because ToJson catches its own errors, serialization failures also end here.
                if (json.HasValue())
                {
                    File.WriteAllText(path, json);
                    return SaveResult.Ok;
                }

                return SaveResult.NoData;
            }
            catch (Exception ex)
            {
                GenericLogger.Logger.ExceptionCallerLog(ex, "Exception during serialization");
                // Write exceptions such as a bad path or denied access report WriteError.
                return SaveResult.WriteError;
            }
        }

        public static T? FromJsonFile<T>(this string path, params JsonConverter[] converters) where T : class
        {
            try
            {
                // A read failure is logged and null returned; the text then goes through
                // FromJson's own handling.
                string json = File.ReadAllText(path);
                return json.FromJson<T>(converters)!;
            }
            catch (Exception ex)
            {
                GenericLogger.Logger.ExceptionCallerLog(ex, "Exception during deserialization");
            }

            return null;
        }

        public static string? JsonParse(this string json)
        {
            if (!json.HasValue())
                return null;
            
            try
            {
                // The text is parsed and re-emitted indented; the literal null parses to no node,
                // so the result is null.
                return JsonNode.Parse(json)?.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
            }
            catch (Exception ex)
            {
                GenericLogger.Logger.ExceptionCallerLog(ex, "Exception during JSON parsing");
            }

            return null;
        }
    }
    #pragma warning restore CS8604
}
