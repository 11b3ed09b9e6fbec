using System.Runtime.Remoting;
using Newtonsoft.Json;
using Polly;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Serilog;

namespace Plugin.App.Extensions.Order
{
    /// <summary>
    /// Расширения <see cref="IOrder"/> для работы с внешними данными.
    /// </summary>
    public static class OrderExternalDataExtensions
    {
        /// <summary>
        /// Установить внешнюю запись данных для заказа.
        /// </summary>
        /// <param name="order">Заказ, для которого записываются данные.</param>
        /// <param name="key">Ключ для записи.</param>
        /// <param name="data">Информация для записи.</param>
        /// <param name="operationService">The operation service.</param>
        /// <param name="credentials">The credentials.</param>
        /// <typeparam name="T">Тип записываемой информации.</typeparam>
        /// <returns>Успешность записи внешних данных.</returns>
        public static bool TrySetExternalData<T>(this IOrder order, string key, T data, IOperationService operationService, ICredentials credentials)
        {
            if (order == null)
            {
                return false;
            }
            
            OrderExternalData<T> externalData = null;
            // Five retries 500 ms apart, which means up to six attempts and about 2.5 s of
            // waiting. Only in-use and modified conflicts are retried. Once retries run out, the
            // last exception is rethrown into the catches below.
            var policy = Policy.Handle<EntityAlreadyInUseException>()
                .Or<EntityModifiedException>()
                .WaitAndRetry(5, item => System.TimeSpan.FromMilliseconds(500),
                    (ex, timeSpan, retryNumber, context) =>
                    {
                        Log.Information(
                            "Set external data failed. ErrorType={ErrorType}. " +
                            "ErrorMessage={ErrorMessage}. " +
                            "Waiting {TimeSpan} before retrying. " +
                            "Attempt number {RetryNumber}.", 
                            ex.GetType(), ex.Message, timeSpan, retryNumber);
                    });
            try
            {
                // SetExternalData runs inside the policy, so each attempt builds a new edit
                // session against a freshly loaded order.
                policy.Execute(() =>
                {
                    externalData = order.SetExternalData(key, data, operationService, credentials);
                });
            }
            catch (RemotingException)
            {
                // RemotingException is not retried and fails the call on the first attempt.
                Log.Error(
                    "Failed to add ExternalData to order {OrderNum}:{OrderId} for key: {Key} and data: {@Data} due to RemotingException",
                    order.Number, order.Id, key, externalData);

                return false;
            }
            catch (EntityAlreadyInUseException)
            {
                // An in-use conflict that gets here has already failed every attempt.
                // EntityModifiedException after the last retry goes to the general catch instead.
                Log.Error(
                    "External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data} becase entity already in use exception.",
                    order.Number, order.Id, key, externalData);

                return false;
            }
            catch (System.Exception ex)
            {
                // Every other failure is logged and reported as false rather than thrown.
                Log.Error(ex,
                    "External data not set to order {OrderNum}:{OrderId} key:{Key} data:{@Data}: {ErrorMessage}",
                    order.Number, order.Id, key, externalData, ex.Message);

                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Установить внешнюю запись данных для заказа.
        /// </summary>
        /// <param name="order">Заказ, для которого записываются данные.</param>
        /// <param name="key">Ключ для записи.</param>
        /// <param name="data">Информация для записи.</param>
        /// <param name="operationService">The operation service.</param>
        /// <param name="credentials">The credentials.</param>
        /// <typeparam name="T">Тип записываемой информации.</typeparam>
        /// <returns>Информация о задаче выгрузки заказа для записи.</returns>
        private static OrderExternalData<T> SetExternalData<T>(this IOrder order, string key, T data, IOperationService operationService, ICredentials credentials)
        {
            if (order == null)
            {
                return null;
            }

            // Data is wrapped so the stored JSON is always an object. For example, true is stored
            // as {"data":true}, and GetExternalData expects that shape.
            var externalData = new OrderExternalData<T>
            {
                Data = data
            };
            var json = externalData.ToJson(Formatting.None);
            var session = operationService.CreateEditSession();
            // Reloading on each attempt means a retry after a conflict works on the latest
            // version, not the one the caller passed in.
            order = order.GetCurrentVersion(operationService);
            session.AddOrderExternalData(key, json, true, order);
            session.SubmitChanges(operationService, credentials);
            Log.Information("Set external data to order {OrderNum}:{OrderId} key:{Key} data:{@Data}", order.Number, order.Id, key, externalData);
            return externalData;
        }

        /// <summary>
        /// Получить внешние данные.
        /// </summary>
        /// <param name="order">Заказ, данные которого запрашиваются.</param>
        /// <param name="operationService">The operation service.</param>
        /// <param name="key">Ключ по которому были записаны данные.</param>
        /// <typeparam name="T">Тип получаемых данных.</typeparam>
        /// <returns>Получаемые данные.</returns>
        public static T GetExternalData<T>(this IOrder order, IOperationService operationService, string key)
        {
            // A missing key is read as "{}", which gives Data the default of T. For bool? that is
            // null.
            return (operationService.TryGetOrderExternalDataByKey(order, key) ?? "{}")
                .FromJson<OrderExternalData<T>>().Data;
        }

        /// <summary>
        /// Информация для записи в объект <see cref="IOrder"/>.
        /// </summary>
        /// <typeparam name="T">Тип записываемых данных.</typeparam>
        public class OrderExternalData<T>
        {
            /// <summary>
            /// Данные для записи.
            /// </summary>
            [JsonProperty("data")]
            public T Data { get; set; }
        }
    }
}
