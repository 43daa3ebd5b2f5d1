/*
 * Wraps the stock-receive web endpoints for proforma invoices as static async calls over
 * WebClient. Each method builds a list of KeyValuePair query values, calls Get or
 * PostJSONWithQueryString, and passes the parsed result either to caller callbacks or to a local
 * that the success lambda captures and the method returns after the await. Failures become toasts
 * showing the HTTP status or the server's "Message" field. When reading or parsing the failure
 * response throws, the catch shows a connection toast and reports the exception through
 * SendEmailRepository with a per-method code. The methods share no state, and
 * GetProformaInvoiceMetaData returns the same StockReceiveMetadataResponse type that
 * SaveProformaInvoice sends back.
 */
using BraneTro.Models.Request;
using BraneTro.Models.Response;
using BraneTro.Service;
using static BraneTro.Service.Routing;
using BraneTro.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using WebClient = BraneTro.Service.WebClient;

namespace BraneTro.Repositories {
	/// <summary>
	/// Stateless static class with no fields, so its methods can be called in any order and from
	/// any page.
	/// </summary>
	public static class StockReceiveRepository {

		/// <summary>
		/// Hands the raw response body to success without parsing it. start and limit page the
		/// rows, so the defaults 0 and 20 ask for the first twenty. There is no failure callback,
		/// so a caller only learns of a failure because success never fires.
		/// </summary>
		public static async Task GetProformaInvoice(
			int proformaId,
			Action<string> success = null,
			int start = 0,
			int limit = 20
		) {

			var queryString = new List<KeyValuePair>();
			queryString.Add( new KeyValuePair( "start", start.ToString() ) );
			queryString.Add( new KeyValuePair( "limit", limit.ToString() ) );
			queryString.Add( new KeyValuePair( "proformaInvoiceId", proformaId.ToString() ) );
			// An empty keyword and a searchType of "-1" are always sent with the paging and
			// invoice id.
			queryString.Add( new KeyValuePair( "keyword", "" ) );
			queryString.Add( new KeyValuePair( "searchType", "-1" ) );

			await WebClient.Get(
				url: WebEndpoint.ProformaInvoiceDetail,
				queryData: queryString,
				successAction: ( responseBody ) => {
					success?.Invoke( responseBody );
				},
				failureAction: ( response ) => {
					// If response is null, reading StatusCode throws and control moves to the
					// connection toast and the error report.
					try {
						Toaster.Toast( response.StatusCode.ToString() );
					} catch( Exception e ) {
						Toaster.Toast( "Internet Connection Interrupted. Please try again" );
						SendEmailRepository.SendError( 6303, "Internet exception: " + e, "GetProformaInvoice" );
					}
				}

			);
		} //GetProformaInvoice


		/// <summary>
		/// Only proformaInvoiceId goes into the query. On an HTTP failure, failure runs after the
		/// status toast. When that toast throws, the catch path runs instead and failure is not
		/// invoked.
		/// </summary>
		public static async Task GetInvoiceDetailsFromProforma(
			int proformaInvoiceId,
			Action<string> success = null,
			Action failure = null,
			int start = 0,
			int limit = 20
		) {

			var queryString = new List<KeyValuePair>();
			queryString.Add( new KeyValuePair( "proformaInvoiceId", proformaInvoiceId.ToString() ) );
			await WebClient.Get(
				url: WebEndpoint.InvoiceDetailFromProforma,
				queryData: queryString,
				successAction: ( responseBody ) => {
					success?.Invoke( responseBody );
				},
				failureAction: ( response ) => {
					try {
						Toaster.Toast( response.StatusCode.ToString() );
						failure?.Invoke();
					} catch( Exception e ) {
						Toaster.Toast( "Internet Connection Interrupted. Please try again" );
						SendEmailRepository.SendError( 7303, "Internet exception: " + e, "GetInvoiceDetailsFromProforma" );
					}
				}


			);
		} //GetInvoiceDetailsFromProforma


		/// <summary>
		/// metadata travels as a JSON string in the query value proformaInvoiceMetaDataJSON, and
		/// requestData travels as the JSON body. saveSuccessed fires only when message.IsSuccess is
		/// true, so a false result gives the caller no signal.
		/// </summary>
		public static async Task SaveProformaInvoice(
			StockReceiveSaveRequest requestData,
			StockReceiveMetadataResponse metadata,
			Action saveSuccessed = null
		) {
			var queryString = new List<KeyValuePair>();
			queryString.Add( new KeyValuePair( "proformaInvoiceMetaDataJSON", JsonConvert.SerializeObject( metadata ) ) );

			await WebClient.PostJSONWithQueryString(
				url: WebEndpoint.ProformaInvoiceSave,
				queryStringData: queryString,
				jsonData: JsonConvert.SerializeObject( requestData ),
				successAction: ( responseBody ) => {
					if( (bool)JObject.Parse( responseBody )["message"]["IsSuccess"] ) {
						saveSuccessed?.Invoke();
					}
				},
				failureAction: async ( response ) => {
					try {
						// TryGetValue looks for the exact key "Message" and leaves token null when
						// it is absent, so no toast is shown. A body that is not a JSON object
						// makes Parse throw, and the catch handles it.
						JToken token = null;
						JObject.Parse(
							await response.Content.ReadAsStringAsync()
						).TryGetValue( "Message", out token );
						if( token != null ) {
							Toaster.Toast( token.ToString() );
						}
					} catch( Exception e ) {
						Toaster.Toast( "Internet Connection Interrupted. Please try again" );
						SendEmailRepository.SendError( 8303, "Internet exception: " + e, "SaveProformaInvoice" );
					}
				}

			);

		} //SaveProformaInvoice

		/// <summary>
		/// Returns null unless the success lambda has run by the time the Get task completes. The
		/// "data" node is turned back into text and then deserialized, so its property names must
		/// match StockReceiveMetadataResponse.
		/// </summary>
		public static async Task<StockReceiveMetadataResponse> GetProformaInvoiceMetaData(
			int proformaInvoiceId
		) {
			var queryString = new List<KeyValuePair>();
			queryString.Add( new KeyValuePair( "proformaInvoiceId", proformaInvoiceId.ToString() ) );
			StockReceiveMetadataResponse metadata = null;
			await WebClient.Get(
				url: WebEndpoint.ProformaInvoiceMeta,
				queryData: queryString,
				successAction: ( responseBody ) => {
					var data = ( JObject.Parse( responseBody )["data"] ).ToString();
					metadata = JsonConvert.DeserializeObject<StockReceiveMetadataResponse>( data );
				},
				failureAction: async ( response ) => {
					try {
						JToken token = null;
						JObject.Parse(
							await response.Content.ReadAsStringAsync()
						).TryGetValue( "Message", out token );
						if( token != null ) {
							Toaster.Toast( token.ToString() );
						}
					} catch( Exception e ) {
						Toaster.Toast( "Internet Connection Interrupted. Please try again" );
						SendEmailRepository.SendError( 9303, "Internet exception: " + e, "GetProformaInvoiceMetaData" );
					}
				}

			);

			return metadata;

		} //GetProformaInvoiceMetaData


		/// <summary>
		/// Builds one comparison row per entry in data.details, pairing the invoice side with the
		/// order side. Success receives order number and date, then invoice number and date, then
		/// the rows. This is the reverse of the order in which they are read.
		/// </summary>
		public static async Task GetComparingItems(
			int proformaInvoiceId,
			Action<
				string,
				DateTime,
				string,
				DateTime,
				List<StockReceiveComparingItemViewModel>
			> success = null
		) {

			var queryString = new List<KeyValuePair>();
			queryString.Add( new KeyValuePair( "proformaInvoiceId", proformaInvoiceId.ToString() ) );
			var items = new List<StockReceiveComparingItemViewModel>();
			await WebClient.Get(
				url: WebEndpoint.ProformaInvoiceCompare,
				queryData: queryString,
				successAction: async ( responseBody ) => {
					var responseData = JObject.Parse( responseBody );
					// When the server reports failure, its Info text is toasted, navigation pops
					// back to the root page, and success is never called.
					if( !(bool)responseData["message"]["IsSuccess"] ) {
						Toaster.Toast( responseData["message"]["Info"].ToString() );
						await NavPage.PopToRootAsync();
						return;
					}
					var data = responseData["data"];
					var invoiceNumber = data["invoiceSide"]["invoiceNumber"].ToString();
					var invoiceDate = data[ "invoiceSide" ][ "invoiceDate" ].ToObject<DateTime>();
					var orderNumber = data[ "orderSide" ][ "orderNumber" ].ToString();
					var orderDate = data[ "orderSide" ][ "orderDate" ].ToObject<DateTime>();
					foreach( var detailData in data["details"].Children() ) {
						// Each child is re-parsed from its text so it can be indexed as its own
						// JObject.
						var detail = JObject.Parse( detailData.ToString() );
						StockReceiveComparingItemViewModel item;
						// A row with no invoice side only gets the description and supplier id
						// from the order side, and only when the order side exists. All
						// invoice-derived numbers keep their defaults.
						if( (bool)detail["invoiceSide"]["isNull"] ) {
							item = new StockReceiveComparingItemViewModel();
							if( !(bool)detail["orderSide"]["isNull"] ) {
								item.StockDesc = detail["orderSide"]["description"].ToString();
								item.StockSupplierId = detail["orderSide"]["stockSupplierId"].ToObject<int>();
							}
						} else {
							item = new StockReceiveComparingItemViewModel() {
								StockDesc = detail["invoiceSide"][ "stockDesc" ].ToString(),
								InvoicePrice = detail[ "invoiceSide" ][ "taxExclusiveUnitPrice" ].ToObject<double>(),
								InvoiceQty = detail[ "invoiceSide" ][ "quantity" ].ToObject<double>(),
								DiffernceInPrice = detail[ "invoiceSide" ][ "priceDifference" ].ToObject<double>(),
								DiffernceInPercentage = detail[ "invoiceSide" ][ "priceDifferencePercentage" ].ToObject<double>(),
								StockSupplierId = detail[ "invoiceSide" ][ "stockSupplierId" ].ToObject<int>(),
								SupplierSellingUnit = detail[ "invoiceSide" ][ "supplierSellingUnit" ].ToObject<double>(),
								SupplierUnitMeasurement = detail[ "invoiceSide" ][ "supplierUnitMeasurement" ].ToString(),
								StockUnitOfMeasurementName = detail[ "invoiceSide" ][ "stockUnitOfMeasurementName" ].ToString(),
								SupplierCost = detail[ "invoiceSide" ][ "supplierCost" ].ToObject<double>(),
								IsLockedInPricing = detail[ "invoiceSide" ][ "isLockedInPricing" ].ToObject<bool>(),
							};

							// metaData is a JSON string nested inside the row. Its "status" value
							// decides whether quantities need attention.
							var metaData = detail[ "invoiceSide" ][ "metaData" ].ToString();
							if( !string.IsNullOrEmpty( metaData ) ) {
								var status = JObject.Parse( metaData )[ "status" ].ToObject<string>();
								// string.Equals here is ordinal and case-sensitive, so any
								// non-empty status other than exactly "CHECKED" flags
								// INCORRECT_QUANTITY. For example, "checked" is flagged, while an
								// empty status is not.
								if( !string.IsNullOrEmpty( status ) && !string.Equals( status, "CHECKED" ) ) {
									item.Action = StockReceiveItemRequiredAction.INCORRECT_QUANTITY;
								}
							}

							// This check runs after the status check and overwrites it. A
							// priceDifference of 0.5 on a locked item gives
							// LOCKED_IN_PRICE_OVERCHARGED even if the status was flagged, while a
							// difference of 0 or below leaves Action unchanged.
							if( item.DiffernceInPrice > 0 && item.IsLockedInPricing ) {
								item.Action = StockReceiveItemRequiredAction.LOCKED_IN_PRICE_OVERCHARGED;
							}
						}
						// Order fields are filled for both kinds of row. IsExistInOrder is set
						// only inside this branch, so when it is set it is true, and rows without
						// an order side keep the default.
						if( !(bool)detail["orderSide"]["isNull"] ) {
							item.OrderPrice = detail[ "orderSide" ][ "taxExclusiveUnitPrice" ].ToObject<double>();
							item.OrderQty = detail[ "orderSide" ][ "quantity" ].ToObject<double>();
							item.IsExistInOrder = !detail[ "orderSide" ][ "isNull" ].ToObject<bool>();
						}
						items.Add( item );
					}
					success?.Invoke(
						orderNumber,
						orderDate,
						invoiceNumber,
						invoiceDate,
						items
					);

				},
				failureAction: async ( response ) => {
					try {
						JToken token = null;
						JObject.Parse(
							await response.Content.ReadAsStringAsync()
						).TryGetValue( "Message", out token );
						if( token != null ) {
							Toaster.Toast( token.ToString() );
						}
					} catch( Exception e ) {
						Toaster.Toast( "Internet Connection Interrupted. Please try again" );
						SendEmailRepository.SendError( 10303, "Internet exception: " + e, "GetComparingItems" );
					}
				}

			);

		} //GetComparingItems


		/// <summary>
		/// businessDepartmentId is always sent as "-1". success runs on IsSuccess. Otherwise the
		/// Info text is toasted and failure runs.
		/// </summary>
		public async static Task TransferProformaInvoice(
			int proformaInvoiceId,
			Action success = null,
			Action failure = null
		) {

			var queryString = new List<KeyValuePair>();
			queryString.Add( new KeyValuePair( "proformaInvoiceId", proformaInvoiceId.ToString() ) );
			queryString.Add( new KeyValuePair( "businessDepartmentId", "-1" ) );
			await WebClient.Get(
				url: WebEndpoint.ProformaInvoiceTransfer,
				queryData: queryString,
				successAction: ( responseBody ) => {
					var responseData = JObject.Parse( responseBody );
					if( (bool)responseData["message"]["IsSuccess"] ) {
						success?.Invoke();
					} else {
						try {
							// A toast error is only logged, so failure below still runs even if
							// the Info text cannot be shown.
							Toaster.Toast( responseData["message"]["Info"].ToString() );
						} catch( Exception e ) {
							Toaster.Log( "Toast error" + e );
						}
						failure?.Invoke();
					}
				},
				failureAction: async ( response ) => {
					try {
						JToken token = null;
						JObject.Parse(
							await response.Content.ReadAsStringAsync()
						).TryGetValue( "Message", out token );
						if( token != null ) {
							Toaster.Toast( token.ToString() );
						}
						// failure runs after the Message toast. If parsing the error body throws
						// first, only the connection toast and report happen and failure is
						// skipped.
						failure?.Invoke();
					} catch( Exception e ) {
						Toaster.Toast( "Internet Connection Interrupted. Please try again" );
						SendEmailRepository.SendError( 30453, "Internet exception: " + e, "TransferProformaInvoice" );
					}
				}

			);
		} //TransferProformaInvoice



		/// <summary>
		/// Returns an empty string unless the call succeeds with non-empty data. isReturnFullUrl
		/// asks the server for a full address instead of a relative one.
		/// </summary>
		public async static Task<string> GetPDFLink( int proformaInvoiceId ) {
			var queryString = new List<KeyValuePair>();
			queryString.Add( new KeyValuePair( "proformaInvoiceId", proformaInvoiceId.ToString() ) );
			queryString.Add( new KeyValuePair( "isReturnFullUrl", "true" ) );
			string pdfLink = "";
			await WebClient.Get(
				url: WebEndpoint.ProformaInvoicePDF,
				queryData: queryString,
				successAction: ( responseBody ) => {
					var responseData = JObject.Parse( responseBody );
					if( (bool)responseData["message"]["IsSuccess"] && !string.IsNullOrEmpty(responseData["data"].ToString())) {
						pdfLink = responseData["data"].ToString();

						//drop whatever follows the .pdf extension
						var pdfIndex = pdfLink.LastIndexOf(".pdf");
						// LastIndexOf returns -1 when ".pdf" is absent, and the "> 0" test also
						// leaves a link that starts with ".pdf" unchanged. For "files/a.pdf?v=2"
						// the index is 7, so Substring(0, 11) keeps "files/a.pdf".
						if( pdfIndex > 0 ) {
							pdfLink = pdfLink.Substring( 0, pdfIndex + 4 );
						}
					}
				},
				failureAction: async ( response ) => {
					try {
						JToken token = null;
						JObject.Parse(
							await response.Content.ReadAsStringAsync()
						).TryGetValue( "Message", out token );
						if( token != null ) {
							Toaster.Toast( token.ToString() );
						}
					} catch( Exception e ) {
						Toaster.Toast( "Internet Connection Interrupted. Please try again" );
						SendEmailRepository.SendError( 3096533, "Internet exception: " + e, "GetPDFLink" );
					}
				}

			);
			return pdfLink;
		} //GetPDFLink

		/// <summary>
		/// Links the proforma invoice's PDF to the given stock order. The server's Info text is
		/// shown as a success or warning toast before success or failure runs.
		/// </summary>
		public async static Task LinkPDF(
			int proformaInvoiceId,
			int stockOrderId,
			Action success = null,
			Action failure = null
		) {
			var queryString = new List<KeyValuePair>();
			queryString.Add( new KeyValuePair( "proformaInvoiceId", proformaInvoiceId.ToString() ) );
			queryString.Add( new KeyValuePair( "stockOrderId", stockOrderId.ToString() ) );
			await WebClient.Get(
				url: WebEndpoint.ProformaInvoiceLinkPDFToOrder,
				queryData: queryString,
				successAction: ( responseBody ) => {
					var responseData = JObject.Parse( responseBody );
					if( (bool)responseData["message"]["IsSuccess"] ) {
						Toaster.Toast( responseData["message"]["Info"].ToString(), ToastType.Success );
						success?.Invoke();
					} else {
						Toaster.Toast( responseData["message"]["Info"].ToString(), ToastType.Warning );
						failure?.Invoke();
					}
				},
				failureAction: async ( response ) => {
					try {
						JToken token = null;
						JObject.Parse(
							await response.Content.ReadAsStringAsync()
						).TryGetValue( "Message", out token );
						if( token != null ) {
							Toaster.Toast( token.ToString() );
						}
						// failure is skipped when reading or parsing the error body throws.
						failure?.Invoke();
					} catch( Exception e ) {
						Toaster.Toast( "Internet Connection Interrupted. Please try again" );
						SendEmailRepository.SendError( 11303, "Internet exception: " + e, "LinkPDF" );
					}
				}

			);
		}

		/// <summary>
		/// Returns -1 when the call fails, when IsSuccess is false, or when the data array is
		/// empty. In the empty case First() throws, the exception is only logged, and orderId stays
		/// -1.
		/// </summary>
		public async static Task<int> GetDummyOrderId( int proformaInvoiceId ) {
			var queryString = new List<KeyValuePair>();
			queryString.Add( new KeyValuePair( "proformaInvoiceId", proformaInvoiceId.ToString() ) );
			int orderId = -1;
			await WebClient.Get(
				url: WebEndpoint.ProformaInvoiceGetDummyOrder,
				queryData: queryString,
				successAction: ( responseBody ) => {
					var responseData = JObject.Parse( responseBody );
					if( (bool)responseData["message"]["IsSuccess"] ) {
						try {
							// Only the first element of the data array is used, and its
							// stockOrderId gives the order id.
							var data = ( responseData["data"].First() ).ToString();

							orderId = JObject.Parse( data )["stockOrderId"].ToObject<int>();
						} catch( Exception e ) {
							Toaster.Log( "Dummy order error " + e );
						}
					}
				},
				failureAction: async ( response ) => {
					try {
						JToken token = null;
						JObject.Parse(
							await response.Content.ReadAsStringAsync()
						).TryGetValue( "Message", out token );
						if( token != null ) {
							Toaster.Toast( token.ToString() );
						}
					} catch( Exception e ) {
						Toaster.Toast( "Internet Connection Interrupted. Please try again" );
						SendEmailRepository.SendError( 3031954, "Internet exception: " + e, "GetDummyOrderId" );
					}
				}
			);
			return orderId;
		} //GetDummyOrderId

		/// <summary>
		/// Uses the same endpoint as GetDummyOrderId but deserializes the whole first element into
		/// a DummyOrder. It returns null in the same cases where GetDummyOrderId returns -1.
		/// </summary>
		public async static Task<DummyOrder> GetDummyOrder( int proformaInvoiceId ) {
			var queryString = new List<KeyValuePair>();
			queryString.Add( new KeyValuePair( "proformaInvoiceId", proformaInvoiceId.ToString() ) );
			DummyOrder order = null;
			await WebClient.Get(
				url: WebEndpoint.ProformaInvoiceGetDummyOrder,
				queryData: queryString,
				successAction: ( responseBody ) => {
					var responseData = JObject.Parse( responseBody );
					if( (bool)responseData["message"]["IsSuccess"] ) {
						try {
							var data = ( responseData["data"].First() ).ToString();
							order = JsonConvert.DeserializeObject<DummyOrder>( data );
							// The parsed order is logged for diagnostics before it is returned.
							Toaster.Log(order);
						} catch( Exception e ) {
							Toaster.Log( "Dummy order error " + e );
						}
					}
				},
				failureAction: async ( response ) => {
					try {
						JToken token = null;
						JObject.Parse(
							await response.Content.ReadAsStringAsync()
						).TryGetValue( "Message", out token );
						if( token != null ) {
							Toaster.Toast( token.ToString() );
						}
					} catch( Exception e ) {
						Toaster.Toast( "Internet Connection Interrupted. Please try again" );
						SendEmailRepository.SendError( 3031954, "Internet exception: " + e, "GetDummyOrder" );
					}
				}
			);
			return order;
		} //GetDummyOrder

	}
}
