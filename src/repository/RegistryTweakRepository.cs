/*
 * Supplies the list of tweak definitions from one of two sources chosen at construction:
 * semicolon-separated text lines parsed by RegistryTweakSerializer, or a JSON document
 * deserialized with Json.NET. It can also filter a list by category. Errors are logged and
 * rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DoNotSpy78.model;
using DoNotSpy78.service;
using Newtonsoft.Json;

namespace DoNotSpy78.repository
{
    internal class RegistryTweakRepository
    {
        private readonly RegistryTweakSerializer _serializer;
        private readonly int _os;
        private readonly string[] _dataArray;
        private readonly string _dataJson;
        private readonly bool _useJson;

        /// <summary>
        /// Stores the inputs as given; nothing is parsed until GetRegistryTweaks is called.
        /// </summary>
        public RegistryTweakRepository(int os, bool useJson, string[] dataArray, string dataJson)
        {
            _serializer = new RegistryTweakSerializer();
            _dataArray = dataArray;
            _dataJson = dataJson;
            _useJson = useJson;
            _os = os;
        }

        #region public methods

        /// <summary>
        /// Returns a new list, so the caller's list isn't changed; an empty input or no match
        /// yields an empty list.
        /// </summary>
        public List<RegistryTweak> GetRegistryTweaksWithCategory(List<RegistryTweak> registryTweaks, Category category)
        {
            try
            {
                var result = new List<RegistryTweak>();
                result.AddRange(registryTweaks.Where(r => r.Category == category));
                return result;
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        public List<RegistryTweak> GetRegistryTweaks()
        {
            try
            {
                if (!_useJson)
                {
                    // Lines the serializer can't parse come back as null entries rather than being
                    // dropped.
                    return _serializer.LoadArrayToRegistryTweaks(_dataArray, _os);
                }
                else
                {
                    return JsonConvert.DeserializeObject<List<RegistryTweak>>(_dataJson);
                }
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                throw;
            }
        }

        #endregion
    }
}
