/*
 * Contract exposing an observable stream of Resource values for new resources.
 */
using System;
using DrasaRa.Bathyscapher.Model.Gaming.Storaging;


namespace DrasaRa.Bathyscapher.Model.Gaming.Achievements
{
	public interface IEventsContainer
	{
		IObservable<Resource> OnNewResource { get; }
	}
}
