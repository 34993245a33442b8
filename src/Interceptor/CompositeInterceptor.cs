/*
 * Fans each interceptor event out to an ordered list of child interceptors, so the pipeline can
 * treat several of them as one. Children run in list order, and an exception from one stops the
 * rest for that event. Children can be added or removed between calls.
 */
using TelriDor.MiniAppService.Dto;
using System;
using System.Collections.Generic;

namespace TelriDor.MiniAppService.Interceptor
{
    /// <summary>
    /// 组合拦截器
    /// </summary>
    public class CompositeInterceptor : IInterceptor
    {
        private List<IInterceptor> _interceptors;
       
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="interceptors">简单拦截器集合</param>
        public CompositeInterceptor(List<IInterceptor> interceptors)
        {
            // A null list is rejected; the caller's list object itself is kept, so later changes
            // to that list are seen here.
            if (interceptors == null)
            {
                throw new ArgumentNullException("interceptors");
            }
            _interceptors = interceptors;
           
        }
        public CompositeInterceptor( )
        {
            _interceptors = new List<IInterceptor>();
        }
        public void OnParsing(ApiParameter apiParameter)
        {
            if (_interceptors != null)
            {

                _interceptors.ForEach(item => { item.OnParsing(apiParameter); });
            }
        }

        public void OnParsed(ApiParameter apiParameter)
        {
            if (_interceptors != null)
            {

                _interceptors.ForEach(item => { item.OnParsed(apiParameter); });
            }
        }

        public void OnInvoking(ApiParameter apiParameter)
        {
            if (_interceptors != null)
            {

                _interceptors.ForEach(item => { item.OnInvoking(apiParameter); });
            }
        }

        public void OnInvoked(ExecuteResult executeResule)
        {
            if (_interceptors != null)
            {
                _interceptors.ForEach(item => { item.OnInvoked(executeResule); });
            }
        }

        public void AddInterceptor(IInterceptor interceptor)
        {
            // Refusing to add itself keeps an event from recursing into this same composite
            // without end; duplicates are not checked, so an interceptor added twice runs twice.
            if (interceptor != null && this != interceptor)
            {
                if (_interceptors == null)
                {
                    _interceptors = new List<IInterceptor>();

                }
                _interceptors.Add(interceptor);
            }


        }

        public void RemoveInterceptor(IInterceptor interceptor)
        {
            if (interceptor != null && _interceptors != null)
            {
                // List.Remove drops only the first matching entry.
                _interceptors.Remove(interceptor);
            }

        }

    }
}
