namespace KBGeneralTask.Presenter
{
    /// <summary>
    /// Specifies optional presenter parameters for <see cref="IGeneralPresenter"/>.
    /// </summary>
    public interface IGeneralPresenterConfig
    {
    }
}
