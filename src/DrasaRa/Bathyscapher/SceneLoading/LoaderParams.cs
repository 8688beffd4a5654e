/*
 * Parameter objects that choose and configure a scene loader. Each subclass reports its
 * LoaderType, and IsFirstLoad is set only by StandartLoaderParams.first. The Standart and UpDown
 * variants have private constructors, so only their shared static instances are used;
 * CapLoaderParams also allows new instances.
 */
namespace DrasaRa.Bathyscapher.SceneLoading
{
    public abstract class LoaderParams
    {
        protected bool isFirstLoad;

        public bool IsFirstLoad
        {
            get { return isFirstLoad; }
        }

        public abstract LoaderType Type
        {
            get;
        }
    }

    public sealed class StandartLoaderParams : LoaderParams
    {
        public static readonly StandartLoaderParams standart = new StandartLoaderParams(false);
        public static readonly StandartLoaderParams first = new StandartLoaderParams(true);

        private StandartLoaderParams(bool isFirstLoad = false)
        {
            this.isFirstLoad = isFirstLoad;
        }

        public override LoaderType Type
        {
            get { return LoaderType.Standart; }
        }
    }

    public sealed class UpDownLoaderParams : LoaderParams
    {
        /// <summary>
        /// up and down are the only two instances, and IsDown is the inverse of isUp.
        /// </summary>
        public static readonly UpDownLoaderParams up = new UpDownLoaderParams(true);
        public static readonly UpDownLoaderParams down = new UpDownLoaderParams(false);

        public readonly bool isUp;

        private UpDownLoaderParams(bool isUp)
        {
            this.isUp = isUp;
        }

        public override LoaderType Type
        {
            get { return LoaderType.UpDown; }
        }

        public bool IsDown
        {
            get { return !isUp; }
        }
    }

    public sealed class CapLoaderParams : LoaderParams
    {
        /// <summary>
        /// Shared instance; a new CapLoaderParams behaves the same because it holds no state of its
        /// own.
        /// </summary>
        public static readonly CapLoaderParams standart = new CapLoaderParams();

        public CapLoaderParams()
        {
        }

        public override LoaderType Type
        {
            get { return LoaderType.Cap; }
        }
    }
}
