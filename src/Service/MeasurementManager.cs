/*
 * Holds measurements, unit conversion factors and supplier measurements in one process-wide
 * instance, loaded by Init in a fixed order. The first two loaders read a JSON snapshot from
 * Caching and call the web endpoint only when that lookup returns null. After a web load they
 * write the whole dictionary back under the same key. The supplier list is fetched from the web on
 * every load. GetById, GetMultiplicator and GetAsList read dictionaries that only the loaders
 * create, so Init must finish before they are called.
 */
using BraneTro.Service.Storage;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using BraneTro.Models.Response;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Net.Http;

namespace BraneTro.Service
{
	public class MeasurementManager
	{
        #region [ Singleton ]
        private static readonly MeasurementManager _instance = new MeasurementManager();
		private MeasurementManager()
		{
		}

		public static MeasurementManager Instance => _instance;

	    /// <summary>
	    /// Awaits each load in turn. Their web error handlers only show a toast, leaving that
	    /// collection empty or as it was before.
	    /// </summary>
	    public static async Task Init()
	    {
	        await Instance.GetAllMeasurements();
            await Instance.GetAllMeasurementConversions();
	        await Instance.FetchAllDistinctSupplierMeasurements();
	    }
        #endregion

        #region [ Consts ]
        /// <summary>
        /// Combined with ALL, these form the two cache keys, measurement_all and
        /// measurementconversion_all.
        /// </summary>
        private const string MEASUREMENT_PREFIX = "measurement_";
        private const string CONVERSION_PREFIX = "measurementconversion_";
        private const string ALL = "all";
        #endregion

        #region [ Cache functions ]

        /// <summary>
        /// Fills _measurements, keyed by measurement Id as a string.
        /// </summary>
        protected async Task GetAllMeasurements()
		{
			if (_measurements == null)
				_measurements = new ConcurrentDictionary<string, MeasurementResponse>();

            string allMeasurementsCacheResult = await Caching.Instance.Get(MEASUREMENT_PREFIX+ALL);

            // A non-null cache string skips the web call, and its entries replace whatever was
            // held in memory.
            if (allMeasurementsCacheResult != null)
            {
                Dictionary<string, MeasurementResponse> measurementsFromCache = JsonConvert.DeserializeObject<Dictionary<string, MeasurementResponse>>(allMeasurementsCacheResult);
                _measurements.Clear();

                foreach (KeyValuePair<string, MeasurementResponse> measurementResponse in measurementsFromCache)
                {
                    _measurements.TryAdd(measurementResponse.Key, measurementResponse.Value);
                }

                return;
            }

            List<KeyValuePair> nameValueCollection = new List<KeyValuePair>();
			await WebClient.Get(WebEndpoint.MeasurementGetAll, nameValueCollection, async (responseBody) 
				=> {

					// Reads the array under "data" and parses each element on its own. TryAdd
					// keeps the first of any duplicate Ids.
					List<JToken> measurementsFromResponse = JObject.Parse(responseBody)["data"].Children().ToList();
					if(_measurements.Count > 0)
						_measurements.Clear();

					foreach (JToken measurementRaw in measurementsFromResponse)
					{
						MeasurementResponse measurementResponse = JsonConvert.DeserializeObject<MeasurementResponse>(measurementRaw.ToString());
						_measurements.TryAdd(measurementResponse.Id.ToString(), measurementResponse);
					}
					// Stores the whole dictionary as JSON with a seven-day TimeSpan, so a later
					// load that gets this string back takes the cache branch above.
					await Caching.Instance.Set(MEASUREMENT_PREFIX + ALL, JsonConvert.SerializeObject(_measurements), new TimeSpan(7, 0, 0, 0));
				}, (response) 
				=> {
					// On failure only a toast with the reason phrase appears, and _measurements
					// keeps its previous contents, which are empty on the first load.
					Toaster.Toast(response.ReasonPhrase, ToastType.Error);
				});
		}

        /// <summary>
        /// Replaces _supplierMeasurements with the data list of a PackagingResponse on each call,
        /// with no cache step.
        /// </summary>
        protected async Task FetchAllDistinctSupplierMeasurements()
		{
			if (_supplierMeasurements == null)
			    _supplierMeasurements = new List<MeasurementResponse>();

			List<KeyValuePair> nameValueCollection = new List<KeyValuePair>();
			await WebClient.Get(WebEndpoint.GetAllDistinctSupplierMeasurements, nameValueCollection, (obj)
			    => 
			    {
			        var packaging = JsonConvert.DeserializeObject<PackagingResponse>(obj);
			        // The whole list is swapped, not merged. A null data value is treated as empty
			        // by GetAllDistinctSupplierMeasurements.
			        _supplierMeasurements = packaging.data;
			    },
			    (obj) 
			    =>
                {
                    // On failure the previous list stays in place.
                    Toaster.Toast("Could not get measurements", ToastType.Error);
			    });


		}

        /// <summary>
        /// Groups conversions by their source measurement Id as a string, so each key holds every
        /// stored conversion from that unit.
        /// </summary>
        protected async Task GetAllMeasurementConversions()
        {
            if (_conversions == null)
                _conversions = new ConcurrentDictionary<string, List<MeasurementConversionResponse>>();

            string allMeasurementConversionsCacheResult = await Caching.Instance.Get(CONVERSION_PREFIX + ALL);

            if (allMeasurementConversionsCacheResult != null)
            {
                Dictionary<string, List<MeasurementConversionResponse>> conversionsFromCache = JsonConvert.DeserializeObject<Dictionary<string, List<MeasurementConversionResponse>>>(allMeasurementConversionsCacheResult);
                _conversions.Clear();

                foreach (KeyValuePair<string, List<MeasurementConversionResponse>> conversionEntry in conversionsFromCache)
                {
                    _conversions.TryAdd(conversionEntry.Key, conversionEntry.Value);
                }

                return;
            }

            List<KeyValuePair> nameValueCollection = new List<KeyValuePair>();
			await WebClient.Get(WebEndpoint.MeasurementGetAllConversions, nameValueCollection, async (responseBody) 
				=> {

					List<JToken> conversionsFromResponse = JObject.Parse(responseBody)["data"].Children().ToList();

				    if (_conversions.Count > 0)
				        _conversions.Clear();

					foreach (JToken conversionRaw in conversionsFromResponse)
					{
						MeasurementConversionResponse conversionResponse = JsonConvert.DeserializeObject<MeasurementConversionResponse>(conversionRaw.ToString());
						// A factor of exactly 1 is not stored, because GetMultiplicator returns 1
						// anyway when nothing matches. For example, a conversion from 3 to 5 with
						// factor 1000 joins the list under key "3", while one from 3 to 6 with
						// factor 1 is dropped.
						if (conversionResponse.Multiplicator != 1)
						{
							// Doorloop de huidige lijst met conversies
							if (_conversions.ContainsKey(conversionResponse.ConvertFrom.ToString()))
							{
								// Als gevonden voeg de nieuwe conversie toe
								List<MeasurementConversionResponse> conversionsFromDictionary;
								_conversions.TryGetValue(conversionResponse.ConvertFrom.ToString(), out conversionsFromDictionary);
                                // The list comes back by reference, so adding to it updates the
                                // stored entry without a second write.
                                conversionsFromDictionary.Add(conversionResponse);
							}
							else
							{
								// Anders nieuwe entry toevoegen met huidige conversie
								_conversions.TryAdd(conversionResponse.ConvertFrom.ToString(), new List<MeasurementConversionResponse> { conversionResponse });
							}
						}
					}

				    // Cached like measurements, but as the grouped dictionary.
				    await Caching.Instance.Set(CONVERSION_PREFIX + ALL, JsonConvert.SerializeObject(_conversions), new TimeSpan(7, 0, 0, 0));
				}, (response) 
				=> {
                    Toaster.Toast(response.ReasonPhrase, ToastType.Error);
				});
		}
        #endregion

        #region [ Get functions ]

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public MeasurementResponse GetById(int id)
		{
			MeasurementResponse measurementFound;
			if (!_measurements.TryGetValue(id.ToString(), out measurementFound))
				return null;

			return measurementFound;
		}

        /// <summary>
        /// Looks only under fromId, so direction matters. With an entry from 3 to 5 of 1000,
        /// GetMultiplicator(3, 5) gives 1000, while GetMultiplicator(5, 3) gives 1 unless a
        /// separate entry from 5 to 3 exists. The first matching entry in list order wins.
        /// </summary>
        public double GetMultiplicator(int fromId, int toId)
		{
			List<MeasurementConversionResponse> conversionListFound;

			if (!_conversions.TryGetValue(fromId.ToString(), out conversionListFound)) // Probeer lijst van gevonden conversies te krijgen
				conversionListFound = new List<MeasurementConversionResponse>(); // Anders lege list geven
			
			foreach(MeasurementConversionResponse conversion in conversionListFound) // Doorloop lijst en kijkt of er gevonden word tot gevraagde conversie
			{
				if (conversion.ConvertTo == toId)
				{
					return conversion.Multiplicator; // gevonden geef gevonden conversie terug
				}
			}
			
			return 1; // geen gevonden geef 1 terug	
		}

	    /// <summary>
	    /// Reloads once when empty, and that reload may take the cache branch again. Returns a new
	    /// list, or an empty one if nothing is held afterwards.
	    /// </summary>
	    public async Task<List<MeasurementResponse>> GetAsList()
	    {
            ICollection<MeasurementResponse> measurementsOnCache = _measurements.Values;
            if (measurementsOnCache.Count < 1)
            {
                await GetAllMeasurements();
                measurementsOnCache = _measurements.Values;
            }

            if (measurementsOnCache.Count < 1)
                return new List<MeasurementResponse>();

            return measurementsOnCache.ToList();
	    }

        /// <summary>
        /// Refetches when the list is null or empty. It returns the held list itself, so any change
        /// a caller makes alters the stored list.
        /// </summary>
        public async Task<List<MeasurementResponse>> GetAllDistinctSupplierMeasurements()
	    {
	        List<MeasurementResponse> measurementsOnMemory = _supplierMeasurements;
	        if (measurementsOnMemory == null || measurementsOnMemory.Count < 1)
	        {
	            await FetchAllDistinctSupplierMeasurements();
                measurementsOnMemory = _supplierMeasurements;
	        }

	        if (measurementsOnMemory == null || measurementsOnMemory.Count < 1)
	            return new List<MeasurementResponse>();

	        return measurementsOnMemory;
	    }

        #endregion

        #region [ Members ]
		/// <summary>
		/// Keyed by measurement Id as a string.
		/// </summary>
		private ConcurrentDictionary<string, MeasurementResponse> _measurements;
		/// <summary>
		/// Keyed by ConvertFrom Id as a string, and each list holds only factors other than 1.
		/// </summary>
		private ConcurrentDictionary<string, List<MeasurementConversionResponse>> _conversions;
		private List<MeasurementResponse> _supplierMeasurements;
        #endregion
    }
}
