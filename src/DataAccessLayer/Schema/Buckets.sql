-- The tables and the function that the buckets library reads and writes, in SQL Server's T-SQL.
-- Batches are separated by GO lines.
CREATE TABLE BUCKETS
(
    BU_BUCKET_ID            BIGINT          NOT NULL PRIMARY KEY,
    BU_NAME                 NVARCHAR(50)    NULL,
    BU_BUCKET_TYPE          INT             NOT NULL,
    BU_ENABLED              BIT             NOT NULL,
    BU_EXPIRATION_DAYS      INT             NULL,
    BU_EXPIRATION_DATE      VARCHAR(50)     NULL,
    BU_ORDER_ON_REPORTS     INT             NULL,
    BU_VISIBLE_FLAGS        BIGINT          NOT NULL,
    BU_K_FACTOR             BIT             NULL,
    BU_LEVEL_FLAGS          BIT             NULL,
    BU_CALCULATION_TYPE     INT             NULL
)

CREATE TABLE CUSTOMER_BUCKET
(
    CBU_CUSTOMER_ID         BIGINT          NOT NULL,
    CBU_BUCKET_ID           BIGINT          NOT NULL,
    CBU_VALUE               MONEY           NULL,
    CBU_UPDATED             DATETIME        NULL,
    PRIMARY KEY (CBU_CUSTOMER_ID, CBU_BUCKET_ID)
)

CREATE TABLE CUSTOMER_BUCKET_BY_GAMING_DAY
(
    CBUD_GAMING_DAY         INT             NOT NULL,
    CBUD_CUSTOMER_ID        BIGINT          NOT NULL,
    CBUD_BUCKET_ID          BIGINT          NOT NULL,
    CBUD_VALUE              MONEY           NULL,
    CBUD_VALUE_ADDED        MONEY           NULL,
    CBUD_VALUE_SUBSTRACTED  MONEY           NULL,
    PRIMARY KEY (CBUD_GAMING_DAY, CBUD_CUSTOMER_ID, CBUD_BUCKET_ID)
)

CREATE TABLE BUCKET_LIMITS_PROFILE
(
    BLP_BUCKET_ID           BIGINT          NOT NULL,
    BLP_PROFILE_ID          BIGINT          NOT NULL,
    BLP_PERMISSION_ADD      BIT             NULL,
    BLP_PERMISSION_SET      BIT             NULL,
    BLP_PERMISSION_SUBTRACT BIT             NULL,
    BLP_LIMIT_DAY           MONEY           NULL,
    BLP_LIMIT_PLAYER        MONEY           NULL,
    BLP_DATETIME            DATETIME        NULL,
    PRIMARY KEY (BLP_BUCKET_ID, BLP_PROFILE_ID)
)

CREATE TABLE BUCKET_LEVELS
(
    BUL_BUCKET_ID           BIGINT          NOT NULL,
    BUL_LEVEL_ID            INT             NOT NULL,
    BUL_A_FACTOR            DECIMAL(18,2)   NULL,
    BUL_B_FACTOR            DECIMAL(18,2)   NULL,
    PRIMARY KEY (BUL_BUCKET_ID, BUL_LEVEL_ID)
)

CREATE TABLE ACCOUNTS
(
    AC_ACCOUNT_ID           BIGINT          NOT NULL PRIMARY KEY,
    AC_HOLDER_LEVEL         INT             NULL,
    AC_LAST_ACTIVITY        DATETIME        NULL
)

CREATE TABLE ACCOUNT_MOVEMENTS
(
    AM_ACCOUNT_ID           BIGINT          NOT NULL,
    AM_TYPE                 INT             NOT NULL,
    AM_ADD_AMOUNT           MONEY           NOT NULL,
    AM_SUB_AMOUNT           MONEY           NOT NULL,
    AM_DATETIME             DATETIME        NOT NULL,
    AM_OPERATION_ID         BIGINT          NULL
)

CREATE TABLE ACCOUNT_OPERATIONS
(
    AO_OPERATION_ID         BIGINT          NOT NULL PRIMARY KEY,
    AO_USER_ID              BIGINT          NULL
)

CREATE TABLE GENERAL_PARAMS
(
    GP_GROUP_KEY            NVARCHAR(50)    NOT NULL,
    GP_SUBJECT_KEY          NVARCHAR(50)    NOT NULL,
    GP_KEY_VALUE            NVARCHAR(MAX)   NULL,
    PRIMARY KEY (GP_GROUP_KEY, GP_SUBJECT_KEY)
)

CREATE TABLE TERMINALS
(
    TE_TERMINAL_ID          INT             NOT NULL PRIMARY KEY,
    TE_THEORETICAL_PAYOUT   MONEY           NULL
)

CREATE TABLE BUCKETS_MULTIPLIER_TO_APPLY
(
    BMA_BUCKET_ID           BIGINT          NOT NULL,
    BMA_TERMINAL_ID         INT             NOT NULL,
    BMA_LEVEL               INT             NOT NULL,
    BMA_MULTIPLIER          DECIMAL(18,2)   NOT NULL
)

CREATE TABLE BUCKETS_MULTIPLIER_SCHEDULE
(
    BM_BUCKET_ID            BIGINT          NOT NULL,
    BM_BUCKET_AFECTED_ID    BIGINT          NULL
)
GO

-- The opening of the gaming day that holds @Date; the day opens at midnight.
CREATE FUNCTION dbo.Opening (@SiteId INT, @Date DATETIME)
RETURNS DATETIME
AS
BEGIN
    RETURN CAST(CAST(@Date AS DATE) AS DATETIME)
END
GO
