namespace Bralavia.Buckets.Application.Enums
{
    /// <summary>
    /// Codes start at 1 and skip 4, so default(ErrorMessageCode), which is 0, names no member, and
    /// an unset code can be told apart from Error. Values are explicit, so new members need unused
    /// numbers rather than a position in the list, because existing numbers must keep their meaning
    /// for anything that already holds them.
    /// </summary>
    public enum ErrorMessageCode
    {
        /// <summary>
        /// Ha ocurrido un error al procesar su peticion.
        /// </summary>
        Error = 1,

        /// <summary>
        /// Ha ocurrido una excepcion al procesar su peticion.
        /// </summary>
        Exception = 2,

        /// <summary>
        /// Faltan uno o mas elementos requeridos.
        /// </summary>
        ValidateError = 3,

        /// <summary>
        /// El valor buscado no es valido.
        /// El producto no se encuentra activo.
        /// La cosecha no se encuentra
        /// </summary>
        ErrorAmountUpdate = 5,

        /// <summary>
        /// Fondos Insuficientes.
        /// </summary>
        InsufficientFunds = 6,

        /// <summary>
        /// Ha fallado el proceso de Crear el Pedido.
        /// </summary>
        CreatePaymentFailed = 7,

        /// <summary>
        /// Ha fallado el proceso de Anular el Pedido.
        /// </summary>
        CancelPaymentFailed = 8,

        /// <summary>
        /// Ha fallado el proceso de Solicitar el pedido.
        /// </summary>
        RequestPaymentFailed = 9,

        /// <summary>
        /// Ha ocurrido un error al buscar el producto.
        /// </summary>
        ErrorOnGetProduct = 10,

        /// <summary>
        /// Ha ocurrido un error en el comprobante.
        /// </summary>
        ErrorOnVoucher = 11,

        /// <summary>
        /// Ha ocurrido un error en el movimiento del cliente.
        /// </summary>
        ErrorOnAccountMovement = 12,

        /// <summary>
        /// Ha ocurrido un error al crear la operacion.
        /// </summary>
        ErrorOnOperationCreate = 13,
    }
}
