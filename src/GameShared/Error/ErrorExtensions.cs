/*
 * Converts GameException errors and dispatches them to handlers registered with the current
 * ServiceProvider. The two As methods rewrap a typed error as a generic notification error or
 * panel error. Handle looks up an IErrorHandler for a status type known at compile time. TryHandle
 * does the same lookup by reflection for an exception whose type is known only at run time.
 */
namespace GameShared.Error {
    using Turbine.Logging;
    using Turbine;
    using System;
    using System.Reflection;
    
    
    public static class ErrorExtensions {
        
        public static GameException<GenericNotificationErrorStatus> AsGenericNotificationError<T>(this GameException<T> originalError) {
            // The original status becomes a DataID-based generic status, and the original
            // exception's InnerException is passed on rather than the exception itself.
            return new GameException<GenericNotificationErrorStatus>(new GenericNotificationErrorStatus(originalError.status), originalError.InnerException);
        }
        
        public static GameException<GenericPanelErrorStatus> AsGenericDialogError<T>(this GameException<T> originalError) {
            return new GameException<GenericPanelErrorStatus>(new GenericPanelErrorStatus(originalError.status), originalError.InnerException);
        }
        
        public static bool Handle<T>(this GameException<T> error) {
            IErrorHandler<T> handler = ServiceProvider.Current.GetService<IErrorHandler<T>>();
            if ((handler == null)) {
                // A missing handler for T is logged as a warning and reported as unhandled.
                LogManager.Current.GetLogger<GameException<T>>().Warn("Handle invoked but no handler found for exception with message {0}", error.Message);
                return false;
            }
            else {
                return handler.Handle(error);
            }
        }
        
        public static bool TryHandle(this Exception ex) {
            Type exceptionType = Turbine.TypeInfoExtensions.GetTypeInfo(ex.GetType());
            // Only an exception whose runtime type is a constructed GameException<> qualifies, and
            // any other type returns false.
            if ((exceptionType.IsGenericType && (exceptionType.GetGenericTypeDefinition() == typeof(GameException<>)))) {
                try {
                    Type underlyingType = exceptionType.GetGenericArguments()[0];
                    Type errorHandlerType = typeof(IErrorHandler<>);
                    Type closedErrorHandlerType = errorHandlerType.MakeGenericType(new Type[] {
                                underlyingType});
                    object errorHandler = ServiceProvider.Current.GetService(closedErrorHandlerType);
                    if ((errorHandler == null)) {
                        return false;
                    }
                    else {
                        MethodInfo handleMethodInfo = closedErrorHandlerType.GetMethod("Handle");
                        object result = handleMethodInfo.Invoke(errorHandler, new object[] {
                                    ex});
                        return ((bool)(result));
                    }
                }
                catch (Exception) {
                    return false;
                }
            }
            else {
                return false;
            }
        }
    }
}
