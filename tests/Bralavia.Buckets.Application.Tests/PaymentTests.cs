/*
 * Checks points payments, their cancellation, and promotions that put credit into a bucket,
 * against balances in the test's transaction. The constructor gives account 1 a balance of 100 in
 * bucket 1 and 2 in bucket 3. Each request carries delegates that record the operations,
 * movements, promotion data and vouchers the logic hands over, and that return fixed operation
 * ids. The tests can then check both what reached the caller's writers and the balances left in
 * CUSTOMER_BUCKET.
 */
using System.Collections.Generic;
using System.Linq;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Buckets.Application.Enums;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Constants.Legacy.Promotions;
using Bralavia.Enums;
using WELVOLIA.Common;
using WELVOLIA.Common.MultiPromos;
using Xunit;

namespace Bralavia.Buckets.Application.Tests
{
    /// <summary>
    /// Points traded for credit, paid with and given back, with the caller's writers.
    /// </summary>
    public class PaymentTests : DatabaseTest
    {
        private readonly List<object> _written = new List<object>();

        public PaymentTests(DatabaseFixture database) : base(database)
        {
            Bucket(1);
            Bucket(3);
            Balance(1, 1, 100m);
            Balance(1, 3, 2m);
        }

        /// <summary>
        /// Movement writers with an empty item list; the account and cashier movements seen later
        /// are the ones the logic builds for the payment.
        /// </summary>
        private CreateMovementsRequestDto Movements()
        {
            return new CreateMovementsRequestDto
            {
                Items = new List<CreateMovementsItemDto>(),
                CreateMovementAccount = (movement, tx) => { _written.Add(movement); return true; },
                CreateMovementCashier = (movement, tx) => { _written.Add(movement); return true; },
            };
        }

        /// <summary>
        /// BucketCreditInitialValue 2 matches the balance set up for bucket 3. The delegates record
        /// their inputs and return promotion id 12 and operation id 900.
        /// </summary>
        private InsertPromotionToAccountRequestDto Promotion(BucketId bucket, decimal credit)
        {
            return new InsertPromotionToAccountRequestDto
            {
                AccountInfo = new AccountInfo { AccountId = 1, HolderLevel = 2 },
                BucketId = bucket,
                BucketCredit = credit,
                BucketCreditInitialValue = 2m,
                CashierSession = new CashierSessionInfoDto { CashierSessionId = 33 },
                ReadPromotionData = (type, tx) => { _written.Add(type); return new ResponseDto<AccountPromotionDto> { Success = true, DataOut = new AccountPromotionDto { Id = 12 } }; },
                InsertOperation = (operation, tx) => { _written.Add(operation); return 900; },
                AddPromotion = (promotion, tx) => { _written.Add(promotion); return new ResponseDto<RechargeOutputParametersDto> { Success = true }; },
            };
        }

        [Fact]
        public void APromotionSetsTheCreditBucket()
        {
            Assert.True(Logic.InsertPromotionToAccount(Promotion(BucketId.CreditNr, 50m), Transaction));

            // The credit replaces the earlier 2 rather than adding to it.
            Assert.Equal(50m, BalanceOf(1, 3));
            Assert.Equal(PROMOTION_TYPE.PROMOTION_TYPE_POINTS_TO_CREDIT, _written.OfType<PROMOTION_TYPE>().Single());
            // The operation carries the promotion id read through ReadPromotionData for the
            // points-to-credit type.
            Assert.Equal((OperationCode.PROMOTION_AUTO_CASH_IN, 12L), _written.OfType<InsertOperationRequestDto>().Select(o => (o.OperationCode, o.PromotionId)).Single());
            var added = _written.OfType<AddPromotionRequestDto>().Single();
            // The promotion is added under the inserted operation, with the credit as reward and
            // the account's id and holder level.
            Assert.Equal((900L, 50m, 1L, 2), (added.OperationId, (decimal)added.PromotionReward, added.InputParameters.AccountId, added.InputParameters.AccountLevel));
        }

        [Fact]
        public void APromotionNeedsACreditBucketASessionAndACredit()
        {
            // A zero credit succeeds without writing anything. A points bucket and a missing
            // cashier session fail, also before any delegate is called, as the empty record and
            // unchanged balance show.
            Assert.True(Logic.InsertPromotionToAccount(Promotion(BucketId.CreditNr, 0m), Transaction));
            Assert.False(Logic.InsertPromotionToAccount(Promotion(BucketId.Points, 50m), Transaction));
            var noSession = Promotion(BucketId.CreditRe, 50m);
            noSession.CashierSession = null;
            Assert.False(Logic.InsertPromotionToAccount(noSession, Transaction));
            Assert.Empty(_written);
            Assert.Equal(2m, BalanceOf(1, 3));

            // A credit balance other than the one the caller read fails the promotion.
            var stale = Promotion(BucketId.CreditNr, 50m);
            stale.BucketCreditInitialValue = 5m;
            // The stored balance is still 2 here.
            Assert.False(Logic.InsertPromotionToAccount(stale, Transaction));
        }

        [Fact]
        public void PointsPayAndTheCancellationGivesThemBack()
        {
            var vouchers = new List<object>();
            var payment = new CreatePaymentWithPointsRequestDto
            {
                AccountId = 1, Amount = 30m, ProductName = "Dinner", CardData = new CardDataDto { CurrentPoints = (Points)100m },
                InsertOperation = (operation, tx) => { _written.Add(operation); return 901; },
                CreatePaymentVoucher = (voucher, tx) => { vouchers.Add(voucher); return true; },
                CreateMovementsRequest = Movements(),
            };

            // No error messages means success; 30 of the 100 points are taken, leaving 70.
            Assert.Empty(Logic.CreatePaymentWithPoints(payment, Transaction).ErrorMessages);
            Assert.Equal(70m, BalanceOf(1, 1));
            // The operation records the payment as a negative amount, while the voucher and the
            // movement carry it as positive.
            Assert.Equal((OperationCode.BUCKETS_PAYMENT, -30m), _written.OfType<InsertOperationRequestDto>().Select(o => (o.OperationCode, o.Amount)).Single());
            Assert.Equal((901L, 30m), vouchers.OfType<CreatePaymentVoucherRequestDto>().Select(v => (v.OperationId, (decimal)v.Amount)).Single());
            // A single account movement subtracts 30 and ends at 70, with one cashier movement
            // beside it.
            Assert.Equal(((MovementType)1501, 30m, 70m), _written.OfType<CreateMovementAccountDto>().Select(m => (m.Type, m.SubAmount, m.FinalBalance)).Single());
            Assert.Equal((CASHIER_MOVEMENT)1201, _written.OfType<CreateMovementCashierDto>().Single().MovementType);

            _written.Clear();
            // The card's current points are given as 70, the balance left by the payment.
            var cancellation = new CancelPaymentWithPointsRequestDto
            {
                AccountId = 1, Amount = 30m, ProductName = "Dinner", CardData = new CardDataDto { CurrentPoints = (Points)70m },
                InsertOperation = (operation, tx) => { _written.Add(operation); return 902; },
                CreatePaymentCancellationVoucher = (voucher, tx) => { vouchers.Add(voucher); return true; },
                CreateMovementsRequest = Movements(),
            };

            Assert.Empty(Logic.CancelPaymentWithPoints(cancellation, Transaction).ErrorMessages);
            // Cancelling adds the 30 back to reach 100 and records a positive operation amount.
            Assert.Equal(100m, BalanceOf(1, 1));
            Assert.Equal((OperationCode.BUCKETS_PAYMENT_CANCELLATION, 30m), _written.OfType<InsertOperationRequestDto>().Select(o => (o.OperationCode, o.Amount)).Single());
            Assert.Single(vouchers.OfType<CreatePaymentCancellationVoucherRequestDto>());
            // The cancellation movement adds 30 and ends at 100.
            Assert.Equal(((MovementType)1601, 30m, 100m), _written.OfType<CreateMovementAccountDto>().Select(m => (m.Type, m.AddAmount, m.FinalBalance)).Single());
        }

        [Fact]
        public void APaymentBeyondTheCardsPointsWritesNothing()
        {
            var payment = new CreatePaymentWithPointsRequestDto
            {
                AccountId = 1, Amount = 130m, CardData = new CardDataDto { CurrentPoints = (Points)100m },
                InsertOperation = (operation, tx) => { _written.Add(operation); return 901; },
                CreateMovementsRequest = Movements(),
            };

            var response = Logic.CreatePaymentWithPoints(payment, Transaction);

            // 130 exceeds the card's 100 points, so the only error is InsufficientFunds.
            Assert.Equal(new[] { ErrorMessageCode.InsufficientFunds }, response.ErrorMessages.Keys);
            Assert.Equal(100m, BalanceOf(1, 1));
            // Nothing reaches the writers and the balance stays 100.
            Assert.Empty(_written);
        }
    }
}
