/*
 * Artifact worker that is activated with an effect processor and an update callback, then ticked
 * by dt.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Effects;

namespace DrasaRa.Bathyscapher.Model.Gaming.Artifacts
{
	public interface IArtifactWorker
	{
		bool IsActive { get; }
		bool Activate(EffectProcessor effectProcessor, TorroLor.Block onUpdate);
		void Tick(float dt);
	}
}
