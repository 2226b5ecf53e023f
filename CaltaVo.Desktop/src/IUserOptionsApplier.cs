/*
 * Declares a single method that applies a UserOptions object to change the configuration.
 */
using CaltaVo.Desktop.ApplicationLayer.Configs;

interface IUserOptionsApplier
{
    void ChangeConfiguration(UserOptions options);
}
