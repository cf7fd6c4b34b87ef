/*
 * Command contract to execute, check executability, raise CanExecuteChanged and Update; the
 * generic form adds strongly typed Execute and CanExecute overloads.
 */
using System;

namespace Turbine.ComponentModel
{
	public interface ICommand
	{
		void Execute( object args );
		bool CanExecute( object args );
		event EventHandler<EventArgs> CanExecuteChanged;
		void Update();
	}

	public interface ICommand<T> : ICommand
	{
		void Execute( T args );
		bool CanExecute( T args );
	}
}
